using Avalonia;
using Avalonia.Media;

namespace Eye.App;

/// <summary>
/// The palette: surfaces and text have a light and a dark value, chosen by
/// <see cref="Dark"/>, which the window sets from the theme; the brand colours are the same in both.
/// </summary>
public static class Look {
  /// <summary>
  /// Read on each access of the properties below, so a colour or brush taken earlier keeps the
  /// theme it was taken under.
  /// </summary>
  public static bool Dark;

  /// <summary>
  /// Both values are ARGB with alpha in the top byte, so Hairline is a translucent line in either
  /// theme.
  /// </summary>
  static Color Of(uint light, uint dark) => Color.FromUInt32(Dark ? dark : light);

  public static Color Page => Of(0xFFF4F5FA, 0xFF0E1020);
  public static Color Card => Of(0xFFFFFFFF, 0xFF1A1D33);
  public static Color Paper => Of(0xFFFFFFFF, 0xFF161929);
  public static Color Hairline => Of(0x1F1C2040, 0x26FFFFFF);
  public static Color Text => Of(0xFF15172B, 0xFFF1F2FA);
  public static Color Secondary => Of(0xFF5E6380, 0xFFA3A8C6);
  public static Color Tertiary => Of(0xFF9599B0, 0xFF6E7390);
  public static Color Accent => Of(0xFF5B4BF0, 0xFF8B80FF);
  public static Color Correct => Of(0xFF17A35A, 0xFF34D07F);
  public static readonly Color Violet = Color.FromRgb(0x7C, 0x4D, 0xFF);
  public static readonly Color Blue = Color.FromRgb(0x2F, 0x6B, 0xFF);
  public static readonly Color Cyan = Color.FromRgb(0x1E, 0xC8, 0xE6);
  public static readonly Color Navy = Color.FromRgb(0x10, 0x18, 0x4A);
  public static readonly Color Orange = Color.FromRgb(0xF5, 0x7C, 0x1F);

  /// <summary>The colour with its alpha scaled by <paramref name="alpha"/>.</summary>
  public static Color A(Color c, double alpha) =>
    Color.FromArgb((byte)Math.Round(c.A * Math.Clamp(alpha, 0, 1)), c.R, c.G, c.B);

  public static IBrush B(Color c, double opacity = 1) => new SolidColorBrush(c, opacity);

  /// <summary>
  /// Caps are always round; only the join can be chosen.
  /// </summary>
  public static IPen Pen(Color c, double thickness = 1, PenLineJoin lineJoin = PenLineJoin.Miter) =>
    new Pen(B(c), thickness, lineCap: PenLineCap.Round, lineJoin: lineJoin);

  /// <summary>The violet-to-blue diagonal of buttons, badges and the brand mark.</summary>
  public static IBrush Brand() => Gradient(0, 0, 1, 1);

  /// <summary>The same gradient left to right, for bars.</summary>
  public static IBrush BrandH() => Gradient(0, 0.5, 1, 0.5);

  /// <summary>
  /// Relative points are fractions of the painted bounds, so (0,0) to (1,1) runs corner to corner
  /// at any size.
  /// </summary>
  static IBrush Gradient(double x0, double y0, double x1, double y1) => new LinearGradientBrush {
    StartPoint = new RelativePoint(x0, y0, RelativeUnit.Relative),
    EndPoint = new RelativePoint(x1, y1, RelativeUnit.Relative),
    GradientStops = { new GradientStop(Violet, 0), new GradientStop(Blue, 1) }
  };
}
