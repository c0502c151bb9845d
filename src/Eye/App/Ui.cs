using System.Globalization;
using Avalonia;
using Avalonia.Media;
using Eye.Core;

namespace Eye.App;

/// <summary>Drawing helpers: laid-out text, cached; rounded rects and polygons; easing curves.</summary>
public static class Ui {
  /// <summary>
  /// The key holds every argument that changes the layout, so an entry is reused only on an exact
  /// match. Nothing is evicted except by ClearCache.
  /// </summary>
  static readonly Dictionary<(string, double, FontWeight, Color, double, TextAlignment, bool, int), FormattedText> Cache = new();

  /// <summary>
  /// Text laid out in the UI language's direction, or left to right when <paramref name="flow"/>
  /// is false (numbers, marks, tiles). With <paramref name="maxLines"/> 1 a long line ends in an ellipsis.
  /// </summary>
  public static FormattedText Text(string text, double size, FontWeight weight = FontWeight.Normal,
        Color? color = null, double maxWidth = double.PositiveInfinity,
        TextAlignment align = TextAlignment.Start, bool flow = true, int maxLines = 0) {
    var c = color ?? Look.Text;
    // The colour is resolved before the key is built, so a null colour and Look.Text share an
    // entry.
    var key = (text, size, weight, c, maxWidth, align, flow, maxLines);
    if (Cache.TryGetValue(key, out var cached)) return cached;
    var ft = new FormattedText(text, CultureInfo.CurrentCulture,
        flow && Strings.Rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
        new Typeface(FontFamily.Default, FontStyle.Normal, weight), size, Look.B(c)) {
      TextAlignment = align,
    };
    if (!double.IsInfinity(maxWidth)) ft.MaxTextWidth = Math.Max(1, maxWidth);
    if (maxLines > 0) {
      ft.MaxLineCount = maxLines;
      ft.Trimming = TextTrimming.CharacterEllipsis;
    }
    return Cache[key] = ft;
  }

  /// <summary>
  /// Strings.Rtl is read when text is laid out but is not part of the key, so entries made before
  /// it changes keep their old direction until this runs.
  /// </summary>
  public static void ClearCache() => Cache.Clear();

  public static Geometry Rounded(Rect r, double radius) => new RectangleGeometry(r, radius, radius);

  public static Geometry Poly(IReadOnlyList<P> points, bool closed = true) {
    var g = new StreamGeometry();
    using (var ctx = g.Open()) {
      // Needs at least one point, because the first one starts the figure.
      ctx.BeginFigure(Pt(points[0]), closed);
      foreach (var p in points.Skip(1)) ctx.LineTo(Pt(p));
      ctx.EndFigure(closed);
    }
    return g;
  }

  /// <summary>The eye outline: two arcs meeting in points at the left and right.</summary>
  public static Geometry Almond(Rect r) {
    var g = new StreamGeometry();
    using (var ctx = g.Open()) {
      ctx.BeginFigure(new Point(r.X, r.Center.Y), true);
      // Control points sit 0.3 of the height beyond the edge, so each arc peaks 0.1 of the height
      // outside the rect. A 100 px tall rect gives a 120 px tall outline.
      ctx.CubicBezierTo(new Point(r.X + r.Width * 0.3, r.Y - r.Height * 0.3),
          new Point(r.Right - r.Width * 0.3, r.Y - r.Height * 0.3), new Point(r.Right, r.Center.Y));
      ctx.CubicBezierTo(new Point(r.Right - r.Width * 0.3, r.Bottom + r.Height * 0.3),
          new Point(r.X + r.Width * 0.3, r.Bottom + r.Height * 0.3), new Point(r.X, r.Center.Y));
      ctx.EndFigure(true);
    }
    return g;
  }

  public static Point Pt(P p) => new(p.X, p.Y);

  public static double Ease(double t) {
    t = Math.Clamp(t, 0, 1);
    // Both halves give 0.5 at t = 0.5, so the curve has no jump where they meet.
    return t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(-2 * t + 2, 3) / 2;
  }

  public static double EaseOut(double t) => 1 - Math.Pow(1 - Math.Clamp(t, 0, 1), 3);

  /// <summary>A pop-in that overshoots a little before it settles.</summary>
  public static double Pop(double t) {
    t = Math.Clamp(t, 0, 1);
    const double c1 = 1.70158, c3 = c1 + 1;
    // Starts at 0, peaks near 1.10 at t ≈ 0.58, and ends at exactly 1.
    return 1 + c3 * Math.Pow(t - 1, 3) + c1 * Math.Pow(t - 1, 2);
  }
}
