using Eye.Core;

namespace Eye.App;

/// <summary>
/// The targets and the channel rows of the colour exercise. The renderer and the
/// hit-testing both read this, so where a slider is drawn cannot come from different
/// arithmetic than where it is picked up.
/// </summary>
public static class ColourLayout
{
    /// <summary>
    /// The target the user is matching, and the colour they built. They sit side by side
    /// above the three channel rows — the comparison is part of the exercise, not an extra.
    /// </summary>
    public static readonly R Target = new(44, 34, 308, 176), Yours = new(368, 34, 308, 176);

    public const double LabelY = 224;
    public const double TrackX = 136, TrackWidth = 540, Thumb = 22;
    public static readonly double[] Rows = { 284, 328, 372 };

    /// <summary>
    /// The centre of a thumb, for the row's track and the channel's value. Kept here so the
    /// code that draws it and the code that hit-tests it cannot disagree about where a
    /// slider is.
    /// </summary>
    public static P ThumbCentre(int row, double value) => new(TrackX + Thumb / 2 + value * (TrackWidth - Thumb), Rows[row]);
}

/// <summary>The rows of <see cref="ColourLayout.Rows"/>, one a channel.</summary>
public static class Colour
{
    public const int Hue = 0, Saturation = 1, Brightness = 2;
}
