namespace Valnovik.Common;

/// <summary>
/// An inline text run's writing direction.
/// </summary>
public enum TextFlow
{
    /// <summary>Use the direction of the text around the run.</summary>
    Neutral,

    /// <summary>Always lay out left to right.</summary>
    LeftToRight,

    /// <summary>Always lay out right to left.</summary>
    RightToLeft
}
