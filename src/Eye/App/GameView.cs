/*
 * Draws every screen of the game (home, play and results) onto one Avalonia control and feeds
 * pointer and keyboard input back to the model and the current board. Each Render picks one
 * uniform scale so the 800 x 700 design box fits the bounds, then draws in design units under that
 * scale; along the looser axis the canvas grows, so _cw and _ch can exceed the design size.
 * Drawing and hit registration happen in the same pass: each button draws itself and appends a
 * Hit, and the next pointer press searches those rectangles, so targets match the last frame
 * drawn. A 16 ms dispatcher timer advances session clocks and the intro demo and requests a redraw
 * on every tick. Right-to-left layout is handled by mirroring leading x positions through LX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Eye.Core;

namespace Eye.App;

/// <summary>
/// The single drawn canvas. Design space is a fixed 800 x 700 board centred
/// and letterboxed inside whatever the window is, so the layout stays exactly
/// as it was designed at any size or resolution. Hit testing and cursor work
/// in the same transformed coordinates the drawing does.
/// </summary>
public sealed class GameView : Control {
  /// <summary>
  /// The scale is chosen so this whole design box fits inside the control; Pad is the side margin
  /// that most layout measures from.
  /// </summary>
  public const double DesignW = 800;
  public const double DesignH = 700;
  public const double Pad = 40;

  public readonly AppModel Model;
  /// <summary>
  /// When set, the animation helpers jump to their end state: counters show the target, eases use
  /// 1, the aurora stops drifting and confetti is skipped.
  /// </summary>
  public bool ReduceMotion;
  /// <summary>
  /// Host callbacks, all optional: each is called with ?. so a null one reads as not full screen or
  /// does nothing.
  /// </summary>
  public Func<bool> IsFullScreen;
  public Action ToggleFullScreen;
  public Action<string> Copy;

  // ---- per-frame state ----
  double _scale = 1, _cw = DesignW, _ch = DesignH, _now, _confettiAt = -10;
  /// <summary>
  /// (-1, -1) means no pointer over the control; LivingEye checks X &lt; 0 for it and
  /// OnPointerExited restores it, and rects placed at positive coordinates never contain it.
  /// </summary>
  Point _mouse = new(-1, -1);
  /// <summary>
  /// Rebuilt on every Render in draw order, so the last entry that contains a point is the one
  /// drawn on top.
  /// </summary>
  readonly List<Hit> _hits = new();
  /// <summary>
  /// The hit under the pointer at press time; PrimaryButton compares rects with it to shrink the
  /// held button, and release fires it only if the pointer is still inside.
  /// </summary>
  Hit _pressedHit;
  readonly DispatcherTimer _timer;

  // ---- interaction state ----
  bool _dragging, _moved;
  /// <summary>
  /// Drag origin in board-local coordinates; every Move during a drag passes this same start
  /// together with the current point.
  /// </summary>
  P _dragStart;
  /// <summary>
  /// Paper rectangle from the last DrawPlay, in design units; pointer handlers use it to decide
  /// whether input belongs to the board.
  /// </summary>
  Rect _boardRect;
  /// <summary>
  /// Left edge of the board content, which is centred horizontally inside the paper; BoardPoint
  /// subtracts it to get board-local x.
  /// </summary>
  double _boardX;
  /// <summary>
  /// Cached BoardView; _boardFor and _boardPuzzle are the keys BoardFor compares to decide whether
  /// it is still valid.
  /// </summary>
  BoardView _board;
  Session _boardFor;
  Puzzle _boardPuzzle;
  /// <summary>
  /// Exists only while an intro is on screen: DrawIntro creates it, and DrawHome or a play frame
  /// without the intro sets it back to null so the demo restarts next time.
  /// </summary>
  DemoDriver _demo;
  ChallengeKind? _demoKind;
  /// <summary>
  /// Key of the last celebration: a new key restarts the burst, and the same value seeds the
  /// confetti generator so the pattern is fixed for that burst.
  /// </summary>
  int _confettiSeed;
  /// <summary>
  /// Switches the copy label to its copied text; any successful button release clears it before
  /// running the button's action.
  /// </summary>
  bool _copied;
  /// <summary>
  /// Cursor type last applied, so a new Cursor is only created when the type actually changes.
  /// </summary>
  StandardCursorType _cursorType = StandardCursorType.Arrow;

  public GameView(AppModel model) {
    Model = model;
    Focusable = true;
    ClipToBounds = true;
    // A 16 ms interval gives roughly sixty redraws per second, queued at render priority.
    _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(16), DispatcherPriority.Render,
        (_, _) => Tick());
    _timer.Start();
  }

  /// <summary>
  /// Samples the clock once so both session ticks and the demo see the same timestamp within a
  /// tick.
  /// </summary>
  void Tick() {
    _now = Clock.Now;
    var s = Model.Session;
    s?.CountdownTick(_now);
    s?.SpotTick(_now);
    _demo?.Tick(_now);
    // Invalidating on every tick keeps the screen redrawing continuously even without input.
    InvalidateVisual(); // animations run for the life of the screen
  }

  /// <summary>
  /// Returns the cached board unless there is none, the session object changed, or the session's
  /// Puzzle reference changed (for example a new round in the same session); reusing it keeps the
  /// board's interaction state across frames.
  /// </summary>
  BoardView BoardFor(Session s) {
    if (_board == null || _boardFor != s || _boardPuzzle != s.Puzzle) {
      _board = new BoardView(s);
      _boardFor = s;
      _boardPuzzle = s.Puzzle;
    }
    return _board;
  }

  // Mirror a board-local x inside a region of width w.
  double LX(double x, double w) => Strings.Rtl ? _cw - x - w : x;

  /// <summary>
  /// Example: bounds of 1200 x 700 give scale min(1.5, 1.0) = 1, so _cw = 1200 and _ch = 700, and
  /// layouts anchored at _cw - Pad move right. The 0.1 floor keeps the later divisions by _scale
  /// finite when bounds are zero.
  /// </summary>
  public override void Render(DrawingContext dc) {
    _now = Clock.Now;
    var size = Bounds;
    _scale = Math.Max(0.1, Math.Min(size.Width / DesignW, size.Height / DesignH));
    _cw = size.Width / _scale;
    _ch = size.Height / _scale;
    // Clearing first means only controls drawn in this frame can be hit.
    _hits.Clear();

    // The aurora is drawn before the scale transform, in device units, so it always covers the
    // whole control.
    DrawAurora(dc, size.Size);

    using (dc.PushTransform(Matrix.CreateScale(_scale, _scale))) {
      switch (Model.Screen) {
        case AppModel.ScreenKind.Home: DrawHome(dc); break;
        case AppModel.ScreenKind.Play:
          if (Model.Session != null) DrawPlay(dc, Model.Session);
          break;
        case AppModel.ScreenKind.Results: DrawResults(dc); break;
      }
      // Confetti draws above every screen for 2.4 seconds after a trigger, the moment its fade in
      // DrawConfetti reaches zero.
      if (_now - _confettiAt < 2.4 && !ReduceMotion) DrawConfetti(dc);
    }
    // Runs after the screen is drawn so the cursor is chosen from this frame's hits.
    UpdateCursor();
  }

  // The background: drifting blue/violet glows.
  void DrawAurora(DrawingContext dc, Size size) {
    dc.FillRectangle(Look.B(Look.Page), new Rect(size));
    double w = size.Width, h = size.Height;
    // t swings between 0 and 1 with a 32-second period, since the sine argument advances by 2π
    // every 32 seconds.
    double t = ReduceMotion ? 0 : (Math.Sin(_now / 16 * Math.PI) + 1) / 2;
    // The glows are stronger on the dark theme than on the light one.
    double op = Look.Dark ? 0.26 : 0.18;

    // Each blob is a radial gradient that fades from op at the centre through 45 % of op halfway
    // out to fully transparent at radius d * 0.8.
    void Blob(Color c, double d, double x, double y) {
      var g = new RadialGradientBrush();
      g.GradientStops.Add(new GradientStop(Look.A(c, op), 0));
      g.GradientStops.Add(new GradientStop(Look.A(c, op * 0.45), 0.5));
      g.GradientStops.Add(new GradientStop(Look.A(c, 0), 1));
      dc.DrawEllipse(g, null, new Point(x, y), d * 0.8, d * 0.8);
    }
    // Linear blend by t: t = 0 gives from and t = 1 gives to, so each blob drifts between two
    // offsets.
    double Mix(double from, double to) => from + (to - from) * t;
    // Example: the violet blob's centre x moves between w * 0.14 at t = 0 and w * 0.28 at t = 1.
    Blob(Look.Violet, w * 0.62, w * 0.18 + w * Mix(-0.04, 0.1), h * 0.22 + h * Mix(-0.05, 0.08));
    Blob(Look.Cyan, w * 0.55, w * 0.88 + w * Mix(0.03, -0.09), h * 0.82 + h * Mix(0.03, -0.1));
    Blob(Look.Blue, w * 0.48, w * 0.62 + w * Mix(-0.08, 0.06), h * 0.12 + h * Mix(0, 0.12));
  }

  /// <summary>
  /// _mouse is in design units, the same space every rect here is built in.
  /// </summary>
  bool Hovered(Rect r) => r.Contains(_mouse);

  void AddHit(Rect r, Action a, bool enabled = true) => _hits.Add(new Hit(r, a, enabled));

  void DrawCard(DrawingContext dc, Rect r, double radius = 18)
    => dc.DrawGeometry(Look.B(Look.Card), Look.Pen(Look.Hairline), Ui.Rounded(r, radius));

  // A pill-shaped action button in the brand gradient.
  double PrimaryButton(
        DrawingContext dc, double leadX, double y, string label, Action action,
        bool enabled = true, double? width = null
      ) {
    // The label is measured first, because the pill's width is text width plus 44 unless a width
    // is passed in.
    var ft = Ui.Text(label, 15, FontWeight.SemiBold,
        Look.A(Colors.White, enabled ? 1 : 0.65), align: TextAlignment.Left);
    double bw = width ?? ft.Width + 44, bh = 42;
    // In RTL, LX mirrors the leading x so the button lies at the same distance from the right
    // edge.
    var r = new Rect(LX(leadX, bw), y, bw, bh);
    bool hot = enabled && Hovered(r);
    // Scale is 1 when not hovered, 0.95 while this button is hovered and held, and 1.04 when
    // merely hovered; Rect equality is by value, so a rect rebuilt this frame still matches the
    // pressed one.
    double sc = !hot ? 1 : _pressedHit != null && _pressedHit.Rect == r ? 0.95 : 1.04;
    // Translates the centre to the origin, scales, then translates back, so the pill grows or
    // shrinks about its own centre.
    var transform = Matrix.CreateTranslation(-r.Center.X, -r.Center.Y) *
        Matrix.CreateScale(sc, sc) *
        Matrix.CreateTranslation(r.Center.X, r.Center.Y);
    using (dc.PushTransform(transform)) {
      using (dc.PushOpacity(enabled ? 1 : 0.55)) {
        dc.DrawRectangle(Look.Brand(), null, new RoundedRect(r, bh / 2),
            new BoxShadows(new BoxShadow {
              OffsetY = 4, Blur = hot ? 16 : 9,
              Color = Look.A(Look.Blue, hot ? 0.55 : 0.30)
            }));
        dc.DrawText(ft, new Point(r.Center.X - ft.Width / 2, r.Center.Y - ft.Height / 2));
      }
    }
    // The hit uses the unscaled rect, so the target does not shift as the button animates.
    AddHit(r, action, enabled);
    // Returns the width so callers can place the next element beside it.
    return bw;
  }

  // A quiet accent-tinted pill.
  double SecondaryButton(DrawingContext dc, double leadX, double y, string label, Action action) {
    var ft = Ui.Text(label, 14, FontWeight.SemiBold, Look.Accent, align: TextAlignment.Left);
    // Height is fixed at 38 and width is text width plus 36 padding.
    double bw = ft.Width + 36, bh = 38;
    var r = new Rect(LX(leadX, bw), y, bw, bh);
    bool hot = Hovered(r);
    // Tint alpha is 0.2 on dark and 0.1 on light, plus 0.08 while hovered.
    dc.DrawGeometry(Look.B(Look.Accent, (Look.Dark ? 0.2 : 0.1) + (hot ? 0.08 : 0)),
        null, Ui.Rounded(r, bh / 2));
    dc.DrawText(ft, new Point(r.Center.X - ft.Width / 2, r.Center.Y - ft.Height / 2));
    AddHit(r, action);
    return bw;
  }

  /// <summary>A small circular icon button (the header controls).</summary>
  void IconButton(DrawingContext dc, Rect r, Glyph g, Action action,
        bool active = false, bool enabled = true) {
    // Disabled buttons never count as hovered, and their hit is registered disabled so the cursor
    // stays an arrow.
    bool hot = enabled && Hovered(r);
    using (dc.PushOpacity(enabled ? 1 : 0.4)) {
      dc.DrawEllipse(active ? Look.Brand() : Look.B(Look.Card), Look.Pen(Look.Hairline), r.Center, r.Width / 2, r.Height / 2);
      // The glyph is inset 27 % of the button width on each side; it is white on the brand fill,
      // accent when hovered, otherwise secondary.
      DrawGlyph(dc, g, r.Deflate(r.Width * 0.27), active ? Colors.White : hot ? Look.Accent : Look.Secondary);
    }
    AddHit(r, action, enabled);
  }

  enum Glyph { Timer, Sound, Mute, Full, Exit, Help, Chevron, Shuffle, Flame, Check, Language }

  /// <summary>Vector glyphs stand in for the app's small set of icon images.</summary>
  static void DrawGlyph(DrawingContext dc, Glyph g, Rect r, Color c) {
    var pen = Look.Pen(c, Math.Max(1.4, r.Width * 0.13), lineJoin: PenLineJoin.Round);
    var b = Look.B(c);
    double x = r.X, y = r.Y, w = r.Width, h = r.Height;
    switch (g) {
      case Glyph.Timer:
        dc.DrawEllipse(null, pen, new Point(x + w / 2, y + h * 0.58), w * 0.42, h * 0.42);
        dc.DrawLine(pen, new Point(x + w / 2, y + h * 0.58), new Point(x + w / 2, y + h * 0.36));
        // The horizontal bar across the top of the box is the stopwatch crown.
        dc.DrawLine(pen, new Point(x + w * 0.38, y), new Point(x + w * 0.62, y));
        break;
      case Glyph.Sound:
      case Glyph.Mute: {
        // Speaker body shared by Sound and Mute; the branch below adds either sound arcs or a
        // cross.
        var spk = Ui.Poly([new P(x, y + h * 0.36), new P(x + w * 0.24, y + h * 0.36),
            new P(x + w * 0.5, y + h * 0.12), new P(x + w * 0.5, y + h * 0.88),
            new P(x + w * 0.24, y + h * 0.64), new P(x, y + h * 0.64)]);
        dc.DrawGeometry(b, null, spk);
        if (g == Glyph.Sound) {
          // Two open arcs; the outer one's control point at 1.08w bulges slightly past the box.
          var arc = new StreamGeometry();
          using (var ctx = arc.Open()) {
            ctx.BeginFigure(new Point(x + w * 0.68, y + h * 0.3), false);
            ctx.QuadraticBezierTo(new Point(x + w * 0.86, y + h * 0.5), new Point(x + w * 0.68, y + h * 0.7), true);
            ctx.EndFigure(false);
            ctx.BeginFigure(new Point(x + w * 0.8, y + h * 0.14), false);
            ctx.QuadraticBezierTo(new Point(x + w * 1.08, y + h * 0.5), new Point(x + w * 0.8, y + h * 0.86), true);
            ctx.EndFigure(false);
          }
          dc.DrawGeometry(null, pen, arc);
        } else {
          // Mute adds two crossing lines to the right of the speaker.
          dc.DrawLine(pen, new Point(x + w * 0.66, y + h * 0.34), new Point(x + w, y + h * 0.66));
          dc.DrawLine(pen, new Point(x + w, y + h * 0.34), new Point(x + w * 0.66, y + h * 0.66));
        }
        break;
      }
      case Glyph.Full:
      case Glyph.Exit: {
        double l = 0.34;
        // Draws an L bracket at a corner; sx and sy are ±1 and point the arms inward, each arm 34
        // % of the box long. Both cases draw the same four brackets.
        void Corner(double cx, double cy, double sx, double sy) {
          dc.DrawLine(pen, new Point(cx, cy + sy * h * l), new Point(cx, cy));
          dc.DrawLine(pen, new Point(cx, cy), new Point(cx + sx * w * l, cy));
        }
        Corner(x, y, 1, 1); Corner(x + w, y, -1, 1);
        Corner(x, y + h, 1, -1); Corner(x + w, y + h, -1, -1);
        break;
      }
      case Glyph.Language: {
        string label = Strings.Raw("controls.language");
        // A label longer than one character uses a smaller size (0.78h against 1.15h) so it stays
        // inside the button.
        var ft = Ui.Text(label, label.Length > 1 ? h * 0.78 : h * 1.15, FontWeight.Bold, c,
            double.PositiveInfinity, TextAlignment.Left, false);
        dc.DrawText(ft, new Point(x + w / 2 - ft.Width / 2, y + h / 2 - ft.Height / 2));
        break;
      }
      case Glyph.Help: {
        var ft = Ui.Text("?", h * 1.25, FontWeight.Bold, c, double.PositiveInfinity, TextAlignment.Left, false);
        dc.DrawText(ft, new Point(x + w / 2 - ft.Width / 2, y + h / 2 - ft.Height / 2));
        break;
      }
      case Glyph.Chevron: {
        // The apex sits near the leading edge, so the chevron points back toward the start of the
        // line in either direction.
        bool rtl = Strings.Rtl;
        double cx = rtl ? x + w * 0.35 : x + w * 0.65;
        double cx2 = rtl ? x + w * 0.7 : x + w * 0.3;
        dc.DrawGeometry(null, pen, Ui.Poly(
            [new P(cx, y + h * 0.15), new P(cx2, y + h * 0.5), new P(cx, y + h * 0.85)], false));
        break;
      }
      case Glyph.Shuffle:
        // Two crossing diagonals plus a corner arrowhead at the upper right.
        dc.DrawLine(pen, new Point(x, y + h * 0.25), new Point(x + w, y + h * 0.8));
        dc.DrawLine(pen, new Point(x, y + h * 0.8), new Point(x + w, y + h * 0.25));
        dc.DrawLine(pen, new Point(x + w * 0.7, y + h * 0.25), new Point(x + w, y + h * 0.25));
        dc.DrawLine(pen, new Point(x + w, y + h * 0.25), new Point(x + w, y + h * 0.5));
        break;
      case Glyph.Flame: {
        var fl = new StreamGeometry();
        using (var ctx = fl.Open()) {
          // One closed figure of two cubic curves from the top point down to the base and back.
          ctx.BeginFigure(new Point(x + w / 2, y), true);
          ctx.CubicBezierTo(new Point(x + w, y + h * 0.4), new Point(x + w, y + h), new Point(x + w / 2, y + h), true);
          ctx.CubicBezierTo(new Point(x, y + h), new Point(x, y + h * 0.5), new Point(x + w / 2, y), true);
          ctx.EndFigure(true);
        }
        dc.DrawGeometry(b, null, fl);
        break;
      }
      case Glyph.Check:
        // A filled disc with a white tick stroked over it.
        dc.DrawEllipse(b, null, r.Center, w / 2, h / 2);
        dc.DrawGeometry(null, Look.Pen(Colors.White, w * 0.12, lineJoin: PenLineJoin.Round),
            Ui.Poly([new P(x + w * 0.27, y + h * 0.52), new P(x + w * 0.44, y + h * 0.68),
                new P(x + w * 0.74, y + h * 0.34)], false));
        break;
    }
  }

  /// <summary>The challenge badge in brand colours: the kind's glyph in white.</summary>
  static void KindBadge(DrawingContext dc, ChallengeKind? kind, Rect r, double opacity = 1) {
    // Coordinates come from At, which scales both fractions by the width, so r is treated as a
    // square; a null kind means mixed practice and shows the shuffle glyph instead.
    using (dc.PushOpacity(opacity)) {
      dc.DrawGeometry(Look.Brand(), null, Ui.Rounded(r, r.Width * 0.28));
      var c = Colors.White;
      double x = r.X, y = r.Y, s = r.Width;
      Point At(double fx, double fy) => new(x + s * fx, y + s * fy);
      var pen = Look.Pen(c, Math.Max(1.4, s * 0.07), lineJoin: PenLineJoin.Round);
      var fill = Brushes.White;
      // The early return still leaves the using block, so the pushed opacity is popped.
      if (kind == null) { DrawGlyph(dc, Glyph.Shuffle, r.Deflate(s * 0.27), c); return; }
      switch (kind.Value) {
        case ChallengeKind.Centre:
          // A ring, a centre dot and four short ticks form a crosshair.
          dc.DrawEllipse(null, pen, At(0.5, 0.5), s * 0.22, s * 0.22);
          dc.DrawEllipse(fill, null, At(0.5, 0.5), s * 0.07, s * 0.07);
          foreach (var (a, b) in new[] { (At(0.5, 0.16), At(0.5, 0.28)), (At(0.5, 0.72), At(0.5, 0.84)),
                  (At(0.16, 0.5), At(0.28, 0.5)), (At(0.72, 0.5), At(0.84, 0.5)) })
            dc.DrawLine(pen, a, b);
          break;
        case ChallengeKind.Bisect:
          dc.DrawLine(pen, At(0.2, 0.5), At(0.8, 0.5));
          dc.DrawEllipse(fill, null, At(0.2, 0.5), s * 0.06, s * 0.06);
          dc.DrawEllipse(fill, null, At(0.8, 0.5), s * 0.06, s * 0.06);
          dc.DrawLine(pen, At(0.5, 0.34), At(0.5, 0.66));
          break;
        case ChallengeKind.Spacing:
          // Three bars at 0.26, 0.5 and 0.74 of the width, evenly spaced.
          foreach (double fx in new[] { 0.26, 0.5, 0.74})
            dc.DrawGeometry(fill, null, Ui.Rounded(new Rect(At(fx - 0.06, 0.26), new Size(s * 0.12, s * 0.48)), s * 0.03));
          break;
        case ChallengeKind.Kern: {
          var k = Ui.Text("Tt", s * 0.46, FontWeight.Bold, c, double.PositiveInfinity, TextAlignment.Left, false);
          dc.DrawText(k, new Point(x + s / 2 - k.Width / 2, y + s / 2 - k.Height / 2));
          break;
        }
        case ChallengeKind.Colour:
          dc.DrawEllipse(null, pen, At(0.5, 0.5), s * 0.26, s * 0.26);
          dc.DrawEllipse(fill, null, At(0.42, 0.38), s * 0.05, s * 0.05);
          dc.DrawEllipse(fill, null, At(0.6, 0.4), s * 0.05, s * 0.05);
          dc.DrawEllipse(fill, null, At(0.38, 0.56), s * 0.05, s * 0.05);
          break;
        case ChallengeKind.Spot:
          // A 2 x 2 grid of rounded squares.
          foreach (var (fx, fy) in new[] { (0.24, 0.24), (0.52, 0.24), (0.24, 0.52), (0.52, 0.52) })
            dc.DrawGeometry(fill, null, Ui.Rounded(new Rect(At(fx, fy), new Size(s * 0.24, s * 0.24)), s * 0.05));
          break;
        case ChallengeKind.Bezier: {
          var curve = new StreamGeometry();
          using (var ctx = curve.Open()) {
            // The curve runs between two endpoint dots, with control points pulling it into an S.
            ctx.BeginFigure(At(0.2, 0.7), false);
            ctx.CubicBezierTo(At(0.35, 0.15), At(0.65, 0.85), At(0.8, 0.3), true);
            ctx.EndFigure(false);
          }
          dc.DrawGeometry(null, pen, curve);
          dc.DrawEllipse(fill, null, At(0.2, 0.7), s * 0.06, s * 0.06);
          dc.DrawEllipse(fill, null, At(0.8, 0.3), s * 0.06, s * 0.06);
          break;
        }
      }
    }
  }

  /// <summary>The hero mark: a little blue eye staring at your cursor, blinking now and then.</summary>
  void LivingEye(DrawingContext dc, Rect r) {
    double s = r.Width;
    dc.DrawRectangle(Look.Brand(), null, new RoundedRect(r, s * 0.225),
        new BoxShadows(new BoxShadow { OffsetY = s * 0.06, Blur = s * 0.30, Color = Look.A(Look.Blue, 0.35) }));
    var eye = new Rect(r.X + s * 0.16, r.Y + s * 0.30, s * 0.68, s * 0.40);
    // cycle is the position within a 4.3-second period, from 0 to 1.
    double cycle = _now % 4.3 / 4.3;
    // The eye is fully open until cycle 0.96, then closes and reopens: at 0.96 the formula gives
    // 1, at 0.98 it gives 0.06, at 1.0 it gives 1 again, a blink of about 0.17 seconds.
    double open = ReduceMotion || cycle < 0.96
        ? 1 : 0.06 + 0.94 * Math.Abs(cycle - 0.98) / 0.02;
    var c = eye.Center;
    // The pointer offset is scaled by 240 horizontally and 150 vertically. dist is never below 1,
    // so a near pointer moves the pupil part way and a far one is normalised to the full offset;
    // for example a pointer 120 units to the right gives dx = 0.5 and moves the pupil 0.5 * 0.13 *
    // s.
    double dx = (_mouse.X - c.X) / 240, dy = (_mouse.Y - c.Y) / 150;
    double dist = Math.Max(1, Math.Sqrt(dx * dx + dy * dy));
    // Without a pointer the pupil rests in the centre.
    if (_mouse.X < 0) { dx = 0; dy = 0; dist = 1; }
    // The lid is a vertical squash about the eye centre, clamped to at least 0.06 so the almond
    // never collapses to zero height.
    var lid = Matrix.CreateTranslation(-c.X, -c.Y) *
        Matrix.CreateScale(1, Math.Clamp(open, 0.06, 1)) * Matrix.CreateTranslation(c.X, c.Y);
    using (dc.PushTransform(lid)) {
      var almond = Ui.Almond(eye);
      dc.DrawGeometry(Brushes.White, null, almond);
      // Clipping to the almond keeps the pupil inside the eye shape as it moves.
      using (dc.PushGeometryClip(almond)) {
        var pupil = new Point(c.X + dx / dist * s * 0.13, c.Y + dy / dist * s * 0.06);
        dc.DrawEllipse(Look.B(Look.Navy), null, pupil, s * 0.125, s * 0.125);
        double ws = Math.Max(1, s * 0.02);
        dc.DrawEllipse(null, Look.Pen(Colors.White, ws, lineJoin: PenLineJoin.Round), pupil,
            s * 0.05, s * 0.05);
        // Two thin white bars cross through the pupil, centred on it.
        dc.FillRectangle(Brushes.White, new Rect(pupil.X - ws / 2, pupil.Y - s * 0.095, ws, s * 0.19));
        dc.FillRectangle(Brushes.White, new Rect(pupil.X - s * 0.095, pupil.Y - ws / 2, s * 0.19, ws));
      }
    }
  }

  /// <summary>The brand-gradient word mark / score.</summary>
  void DrawGradientText(DrawingContext dc, string text, double size, FontWeight weight, double leadX, double y) {
    // The text is only used for its outline geometry, which is then filled with the brand brush;
    // the colour passed here is not what shows.
    var ft = Ui.Text(text, size, weight, Look.Blue, align: TextAlignment.Left);
    var geo = ft.BuildGeometry(new Point(LX(leadX, ft.Width), y));
    // BuildGeometry can return null, in which case nothing is drawn.
    if (geo != null) dc.DrawGeometry(Look.Brand(), null, geo);
  }

  /// <summary>Animated counter with an ease-out.</summary>
  double Counting(double target, double since, double seconds = 0.9) =>
      ReduceMotion ? target : target * Ui.EaseOut((_now - since) / seconds);

  // ---- the header controls ----

  void Controls(DrawingContext dc, double y) {
    // Four buttons, placed 38 units apart from the trailing edge; only the timer button shows an
    // active fill, and each setting toggle is saved right away.
    bool full = IsFullScreen?.Invoke() ?? false;
    var buttons = new (Glyph, Action, bool)[] {
      (Glyph.Timer, () => { Model.Settings.TimerOn = !Model.Settings.TimerOn; Model.Settings.Save(); }, Model.Settings.TimerOn),
      (Glyph.Language, ToggleLanguage, false),
      (Model.Settings.SoundOn ? Glyph.Sound : Glyph.Mute, () => { Model.Settings.SoundOn = !Model.Settings.SoundOn; Model.Settings.Save(); }, false),
      (full ? Glyph.Exit : Glyph.Full, () => ToggleFullScreen?.Invoke(), false)
    };
    // RightToLeft puts the brand mark on the right, so the controls move to the left.
    for (int i = 0; i < buttons.Length; i++) {
      // Example: with _cw = 800 the buttons sit at x = 730, 692, 654 and 616; in RTL they start at
      // Pad and move right instead.
      double rightX = _cw - Pad - 30 - i * 38;
      var r = new Rect(Strings.Rtl ? Pad + i * 38 : rightX, y, 30, 30);
      var (g, a, on) = buttons[i];
      IconButton(dc, r, g, a, active: on);
    }
  }

  /// <summary>Flips English/Arabic, re-laying out the whole drawn UI.</summary>
  public void ToggleLanguage() {
    // Switches to English when the current language is right-to-left and to Arabic otherwise, then
    // saves the choice.
    Model.Settings.Language = Strings.Rtl ? "en" : "ar";
    Model.Settings.Save();
    // The language is set before the cache is cleared, so text rebuilt after the clear uses the
    // new strings and direction.
    Strings.Language = Model.Settings.Language;
    Ui.ClearCache();
    InvalidateVisual();
  }

  // ---- home ----

  void DrawHome(DrawingContext dc) {
    // Showing home drops any intro demo, so it starts fresh when play resumes.
    _demo = null;
    double y = 22;
    string today = Model.Today;
    var hist = Model.History;

    // brand row
    LivingEye(dc, new Rect(LX(Pad, 64), y, 64, 64));
    DrawGradientText(dc, Strings.Raw("app.name"), 40, FontWeight.Black, 120, y - 2);
    var sub = Ui.Text(Strings.Raw("app.tagline"), 14, color: Look.Secondary, align: TextAlignment.Left);
    dc.DrawText(sub, new Point(LX(120, sub.Width), y + 46));
    Controls(dc, y + 6);
    // The streak pill is shown only for a streak above zero.
    int streak = hist.Streak(today);
    if (streak > 0) {
      var n = Ui.Text(Strings.T("home.streak", ("n", streak)), 13, FontWeight.SemiBold, Look.Orange, align: TextAlignment.Left);
      double pw = n.Width + 40;
      // The offset 152 is the width of the four header controls (4 * 38), so the pill ends 8 units
      // before them.
      var pill = new Rect(LX(_cw - Pad - 152 - 8 - pw, pw), y + 6, pw, 30);
      dc.DrawGeometry(Look.B(Look.Orange, 0.14), null, Ui.Rounded(pill, 15));
      // The flame sits at the leading side of the pill in either direction, with the text after
      // it.
      DrawGlyph(dc, Glyph.Flame, new Rect(Strings.Rtl ? pill.Right - 26 : pill.X + 12, pill.Y + 8, 11, 14), Look.Orange);
      dc.DrawText(n, new Point(Strings.Rtl ? pill.X + 12 : pill.X + 28, pill.Center.Y - n.Height / 2));
    }

    var result = Model.TodayResult;
    int done = result?.Rounds.Count ?? 0;
    bool complete = result?.IsComplete ?? false;

    // the card
    var card = new Rect(Pad, y + 84, _cw - Pad * 2, 196);
    DrawCard(dc, card, 18);
    // The revolving glow is shown only while today's set is not complete.
    if (!complete) DrawGlow(dc, card);

    double left = Pad + 22, w = card.Width - 44;
    var eyebrow = Ui.Text(Strings.Raw("home.today"), 12, FontWeight.Bold, Look.Secondary, align: TextAlignment.Left);
    dc.DrawText(eyebrow, new Point(LX(left, eyebrow.Width), card.Y + 18));
    var date = Ui.Text(Strings.LongDate(today), 19, FontWeight.SemiBold, Look.Text, align: TextAlignment.Left);
    dc.DrawText(date, new Point(LX(left, date.Width), card.Y + 36));
    if (complete && result != null) {
      // The score counts up from when the screen was shown; its position uses the final total's
      // width so it does not shift while counting.
      int total = (int)Math.Round(Counting(result.Total, Model.ScreenSince));
      double scoreW = Ui.Text(result.Total.ToString(), 44, FontWeight.Black,
          Look.Blue, double.PositiveInfinity, TextAlignment.Left, false).Width;
      DrawGradientText(dc, total.ToString(), 44, FontWeight.Black, Pad + card.Width - 22 - scoreW, card.Y + 14);
    }

    // the seven challenge badges
    double cw = w / 7;
    // One badge for each of the first seven entries of Kinds.Daily, spread evenly across the card.
    for (int i = 0; i < 7; i++) {
      var kind = Kinds.Daily[i];
      // A kind with no round played today is drawn at 0.4 opacity with its short name instead of
      // points.
      var played = result?.Rounds.FirstOrDefault(r => r.Kind == kind);
      // Each badge pops 0.05 seconds after the one before it, over 0.45 seconds.
      double pop = ReduceMotion ? 1 : Ui.Pop((_now - Model.ScreenSince - 0.05 * i) / 0.45);
      double midX = left + cw * i + cw / 2;
      // The badge centre is a point rather than a box, so it is mirrored about _cw directly
      // instead of through LX.
      double midAbs = Strings.Rtl ? _cw - midX : midX; // board (absolute) x of the badge centre
      var cell = new Rect(midAbs - 18, card.Y + 74, 36, 36);
      // The scale is held above 0.01 so the transform never becomes zero or negative.
      using (dc.PushTransform(Matrix.CreateTranslation(-cell.Center.X, -cell.Center.Y) *
          Matrix.CreateScale(Math.Max(0.01, pop), Math.Max(0.01, pop)) *
          Matrix.CreateTranslation(cell.Center.X, cell.Center.Y)))
        KindBadge(dc, kind, cell, played == null ? 0.4 : 1);
      var num = Ui.Text(played != null ? played.Points.ToString() : Strings.KindShort(kind),
          11, played == null ? FontWeight.Medium : FontWeight.Bold,
          played == null ? Look.Secondary : Look.Text, cw - 4, align: TextAlignment.Center, maxLines: 1);
      dc.DrawText(num, new Point(midAbs - (cw - 4) / 2, card.Y + 116));
    }

    // Buttons sit 22 units above the card bottom; 42 is the primary button height.
    double actionY = card.Bottom - 22 - 42;
    if (complete && result != null) {
      // Results and copy buttons are trailing-aligned: results in a fixed 150 slot, copy in a 132
      // slot 12 units before it.
      PrimaryButton(dc, Pad + card.Width - 22 - 150, actionY, Strings.Raw("home.seeResults"),
          () => Model.ShowResults(today), width: 150);
      SecondaryButton(dc, Pad + card.Width - 22 - 150 - 12 - 132, actionY + 2,
          Strings.Raw(_copied ? "home.copied" : "home.copy"), () => {
            Copy?.Invoke(Strings.ShareText(result));
            // Set after Copy runs; OnPointerReleased clears _copied before calling the action, so
            // this click leaves it set until another button is pressed.
            _copied = true;
          });
      // Width w - 320 leaves room for the two buttons beside the line.
      var line = Ui.Text(Strings.T("home.doneToday", ("verdict", Strings.Verdict(result.Total))),
          14, color: Look.Secondary, maxWidth: w - 320, align: TextAlignment.Start);
      dc.DrawText(line, new Point(LX(left, w - 320), actionY + 21 - line.Height / 2));
    } else {
      // Play when no round is done yet, continue once at least one is.
      string cta = Strings.Raw(done == 0 ? "home.play" : "home.continue");
      double ctaW = Ui.Text(cta, 15, FontWeight.SemiBold, Colors.White, align: TextAlignment.Left).Width + 44;
      PrimaryButton(dc, Pad + card.Width - 22 - ctaW, actionY, cta, Model.StartDaily);
      // The total shown is rounds done plus the rounds History still lists as remaining for today.
      var note = Ui.Text(done == 0 ? Strings.Raw("home.todayIntro") : Strings.T("home.resume",
          ("played", done), ("total", done + hist.Remaining(today).Count)),
          14, color: Look.Secondary, maxWidth: w - ctaW - 20, align: TextAlignment.Start);
      dc.DrawText(note, new Point(LX(left, w - ctaW - 20), actionY + 21 - note.Height / 2));
    }

    double secY = card.Bottom + 22;
    var plabel = Ui.Text(Strings.Raw("home.practice"), 12, FontWeight.Bold, Look.Secondary, align: TextAlignment.Left);
    dc.DrawText(plabel, new Point(LX(Pad, plabel.Width), secY));
    double gridTop = secY + 24;
    const double gap = 12;
    // Four columns with three gaps between them fill the width inside the pads.
    double colW = (_cw - Pad * 2 - gap * 3) / 4;
    const double rowH = 84;
    // Eight tiles: the first seven daily kinds, then a null kind for mixed practice.
    for (int i = 0; i < 8; i++) {
      int col = i % 4, row = i / 4;
      var tile = new Rect(LX(Pad + col * (colW + gap), colW), gridTop + row * (rowH + gap), colW, rowH);
      ChallengeKind? kind = i < 7 ? Kinds.Daily[i] : null;
      // Tiles fade in and slide up 16 units, each starting 0.04 seconds after the previous one.
      double shown = ReduceMotion ? 1 : Ui.EaseOut((_now - Model.ScreenSince - 0.15 - 0.04 * i) / 0.4);
      using (dc.PushOpacity(shown)) {
        using (dc.PushTransform(Matrix.CreateTranslation(0, (1 - shown) * 16))) {
          bool hot = Hovered(tile);
          var tg = Ui.Rounded(tile, 16);
          dc.DrawGeometry(Look.B(Look.Card), Look.Pen(hot ? Look.A(Look.Accent, 0.7) : Look.Hairline, hot ? 1.5 : 1), tg);
          KindBadge(dc, kind, new Rect(Strings.Rtl ? tile.Right - 14 - 34 : tile.X + 14, tile.Y + 12, 34, 34));
          string title = kind != null ? Strings.KindTitle(kind.Value) : Strings.Raw("home.mixed");
          string sub2;
          int? best = null;
          if (kind != null) {
            var ps = hist.PracticeStatsFor(kind.Value);
            sub2 = ps.Played > 0 ? Strings.T("home.playedAvg", ("played", ps.Played), ("avg", ps.Average ?? 0)) : Strings.Raw("home.notPlayed");
            if (ps.Played > 0) best = ps.Best;
          } else {
            sub2 = Strings.Raw("home.random");
          }
          var t1 = Ui.Text(title, 15, FontWeight.SemiBold, Look.Text, colW - 28, align: TextAlignment.Start, maxLines: 1);
          dc.DrawText(t1, new Point(tile.X + 14, tile.Y + 50));
          var t2 = Ui.Text(sub2, 12, color: Look.Secondary, maxWidth: colW - 28, align: TextAlignment.Start, maxLines: 1);
          dc.DrawText(t2, new Point(tile.X + 14, tile.Y + 68));
          if (best.HasValue) {
            var bt = Ui.Text(best.Value.ToString(), 13, FontWeight.Bold, Look.Accent,
                double.PositiveInfinity, TextAlignment.Left, false);
            // In RTL the best-score chip moves to the leading x of the tile.
            var chip = new Rect(Strings.Rtl ? tile.X + 14 : tile.Right - 14 - bt.Width - 16, tile.Y + 18,
                bt.Width + 16, 22);
            dc.DrawGeometry(Look.B(Look.Accent, 0.12), null, Ui.Rounded(chip, 11));
            dc.DrawText(bt, new Point(chip.X + 8, chip.Center.Y - bt.Height / 2));
          }
        }
      }
      // The hit is registered outside the opacity and slide transforms with the final rect, so a
      // tile can be clicked while it is still animating; kind is declared inside the loop, so each
      // closure keeps its own value.
      AddHit(tile, () => Model.StartPractice(kind), true);
    }

    // the foot
    double fy = _ch - 34, fx = Pad;
    // Each stat draws its label, then its value 6 units after it, and advances fx past both plus a
    // 22 gap.
    void FootStat(string label, string value) {
      var lt = Ui.Text(label, 13, color: Look.Secondary, align: TextAlignment.Left);
      var st = Ui.Text(value, 13, FontWeight.SemiBold, Look.Text, align: TextAlignment.Left);
      dc.DrawText(lt, new Point(LX(fx, lt.Width), fy));
      dc.DrawText(st, new Point(LX(fx + lt.Width + 6, st.Width), fy));
      fx += lt.Width + 6 + st.Width + 22;
    }
    int days = hist.CompleteDays.Count;
    FootStat(Strings.Raw("home.daysPlayed"), days == 0 ? "–" : days.ToString());
    FootStat(Strings.Raw("home.average"), hist.AverageTotal?.ToString() ?? "–");
    FootStat(Strings.Raw("home.bestDay"), hist.BestTotal?.ToString() ?? "–");
    var off = Ui.Text(Strings.Raw("home.offline"), 12, color: Look.Tertiary, align: TextAlignment.Left);
    // The offline label sits at the opposite end of the foot from the stats.
    dc.DrawText(off, new Point(Strings.Rtl ? Pad : _cw - Pad - off.Width, fy + 1));
  }

  /// <summary>A slow revolving rainbow ring around the card, brand colours into cyan.</summary>
  void DrawGlow(DrawingContext dc, Rect r) {
    // The conic gradient makes one full turn every 7 seconds.
    double ang = ReduceMotion ? 0 : (_now / 7 * 360) % 360;
    var g = new ConicGradientBrush { Angle = ang };
    g.GradientStops.Add(new GradientStop(Look.Violet, 0));
    g.GradientStops.Add(new GradientStop(Look.Blue, 0.25));
    g.GradientStops.Add(new GradientStop(Look.Cyan, 0.5));
    g.GradientStops.Add(new GradientStop(Look.A(Look.Cyan, 0.2), 0.75));
    g.GradientStops.Add(new GradientStop(Look.Violet, 1));
    // Deflating by 1 with radius 17 keeps the 2-unit stroke inside the card's radius-18 outline.
    dc.DrawGeometry(null, new Pen(g, 2, lineJoin: PenLineJoin.Bevel),
        Ui.Rounded(r.Deflate(1), 17));
  }

  // ---- play screen ----

  void DrawPlay(DrawingContext dc, Session s) {
    var kind = s.Puzzle.Kind;

    // top bar: back, round dots / practice tally
    double topY = 16;
    var back = Ui.Text(Strings.Raw("play.home"), 13, FontWeight.SemiBold, Look.Secondary, align: TextAlignment.Left);
    // The back box extends 6 units before Pad and is 30 wider than its text, leaving room for the
    // chevron.
    var backBox = new Rect(LX(Pad - 6, back.Width + 30), topY + 4, back.Width + 30, 32);
    if (Hovered(backBox)) dc.DrawGeometry(Look.B(Look.Hairline), null, Ui.Rounded(backBox, 16));
    DrawGlyph(dc, Glyph.Chevron, new Rect(Strings.Rtl ? backBox.Right - 18 : backBox.X + 8,
        backBox.Center.Y - 5, 8, 10), Look.Secondary);
    dc.DrawText(back, new Point(Strings.Rtl ? backBox.X + 6 : backBox.X + 22, backBox.Center.Y - back.Height / 2));
    AddHit(backBox, Model.GoHome);

    var helpR = new Rect(LX(_cw - Pad - 30, 30), topY + 5, 30, 30);
    // Help is disabled once the round is revealed or while the intro is already showing.
    IconButton(dc, helpR, Glyph.Help, Model.ShowIntro, enabled: !s.IsRevealed && !s.ShowIntro);

    // Daily progress is a row of dots drawn right to left, starting before the round label.
    if (s.Mode == Session.ModeKind.Daily) {
      var roundLabel = Ui.Text(Strings.T("play.round", ("n", s.RoundNumber), ("total", s.RoundCount)),
          12, FontWeight.SemiBold, Look.Secondary, align: TextAlignment.Left);
      double x = _cw - Pad - 30 - 14 - roundLabel.Width;
      dc.DrawText(roundLabel, new Point(LX(x, roundLabel.Width), topY + 20 - roundLabel.Height / 2));
      x -= 14;
      // The current round is 26 wide and the others 12, with 7 between them. Example: RoundCount 7
      // and RoundNumber 3 fill dots 0 and 1, and dot 2 only after the reveal.
      for (int i = s.RoundCount - 1; i >= 0; i--) {
        bool current = i == s.RoundNumber - 1;
        bool filled = i < s.RoundNumber - 1 || (current && s.IsRevealed);
        double w = current ? 26 : 12;
        x -= w;
        var dot = new Rect(LX(x, w), topY + 17, w, 6);
        dc.DrawGeometry(filled ? Look.Brand() : Look.B(Look.Secondary, 0.25), null, Ui.Rounded(dot, 3));
        x -= 7;
      }
    } else {
      string label = Strings.Raw(s.IsMixed ? "play.mixedPractice" : "play.practice");
      var rs = s.PracticeResults;
      // With no results yet only the name is shown; this check also keeps the average from
      // dividing by zero.
      var lab2 = Ui.Text(rs.Count == 0 ? label : Strings.T("play.practiceStats",
          ("name", label), ("count", rs.Count), ("avg", rs.Sum(r => r.Points) / rs.Count)),
          12, FontWeight.SemiBold, Look.Secondary, align: TextAlignment.Left);
      dc.DrawText(lab2, new Point(LX(_cw - Pad - 30 - 14 - lab2.Width, lab2.Width),
          topY + 20 - lab2.Height / 2));
    }

    // header: the challenge badge and title
    double hy = 64;
    // The header and board fade in over 0.35 seconds from the session's clock start, and the
    // header slides 40 units in from the leading side.
    double enter = ReduceMotion ? 1 : Ui.EaseOut((_now - s.ClockStartFor()) / 0.35);
    using (dc.PushOpacity(enter)) {
      using (dc.PushTransform(Matrix.CreateTranslation((1 - enter) * 40 * (Strings.Rtl ? -1 : 1), 0))) {
        KindBadge(dc, kind, new Rect(LX(Pad, 40), hy, 40, 40));
        var title = Ui.Text(Strings.KindTitle(kind), 24, FontWeight.SemiBold, Look.Text, align: TextAlignment.Left);
        dc.DrawText(title, new Point(LX(94, title.Width), hy - 4));
        double iw = _cw - Pad * 2 - 54;
        // The instruction key is built from the kind; Kern in RTL appends a note and drops to 12
        // points so both fit in two lines.
        var instr = Ui.Text(Strings.Raw("kind." + Kinds.Raw(kind) + ".instruction") +
            (kind == ChallengeKind.Kern && Strings.Rtl ? " " + Strings.Raw("kern.latinNote") : ""),
            kind == ChallengeKind.Kern && Strings.Rtl ? 12 : 14,
            color: Look.Secondary, maxWidth: iw, align: TextAlignment.Start, maxLines: 2);
        dc.DrawText(instr, new Point(LX(94, iw), hy + 28));
      }
    }

    double boardY = 126;

    // board region is centred
    double boardW = Board.Width, boardH = Board.Height;
    // The paper spans the full width between the pads, and the board is centred inside it; both
    // are stored for pointer mapping.
    var paper = new Rect(Pad, boardY, _cw - Pad * 2, boardH);
    _boardRect = paper;
    _boardX = Pad + (paper.Width - boardW) / 2;
    dc.DrawRectangle(Look.B(Look.Paper), Look.Pen(Look.Hairline), new RoundedRect(paper, 18),
        new BoxShadows(new BoxShadow { OffsetY = 6, Blur = 16, Color = Look.A(Colors.Black, Look.Dark ? 0.45 : 0.08) }));

    var board = BoardFor(s);
    // The board draws in its own local coordinates after this translation, the same origin
    // BoardPoint subtracts.
    using (dc.PushTransform(Matrix.CreateTranslation(_boardX, boardY)))
    using (dc.PushOpacity(enter))
      board.Draw(dc, _now, interactive: true);

    // the intro demo, played over the real puzzle
    if (s.ShowIntro) DrawIntro(dc, s, paper);
    else _demo = null;

    // timer bar across the top of the paper
    if (Model.Settings.TimerOn && s.TimeLimit is { } limit && !s.ShowIntro)
      DrawCountdown(dc, s, limit, paper);

    var result = s.Result;
    // The key combines the session index with the reveal time in tenths, so each reveal of 90 or
    // more starts one burst. Example: Index 2 revealed at 12.34 gives 2 + 1000 * 123 = 123002.
    if (result != null && result.Points >= 90 && _confettiSeed != s.Index + 1000 * (int)(s.RevealedAt * 10)) {
      _confettiSeed = s.Index + 1000 * (int)(s.RevealedAt * 10);
      _confettiAt = _now;
    }

    // footer
    double fy = boardY + boardH + 14;
    // The footer has three states: intro note, revealed score, or hint with Done button.
    if (s.ShowIntro) {
      var w = Ui.Text(Strings.Raw("play.watch"), 12, color: Look.Secondary, align: TextAlignment.Left);
      dc.DrawText(w, new Point(LX(Pad, w.Width), fy + 30));
    } else if (result != null) {
      double reveal = s.RevealedAt;
      DrawGradientText(dc, ((int)Math.Round(Counting(result.Points, reveal))).ToString(), 46,
          FontWeight.Black, Pad, fy + 8);
      // Width is taken from the final points, at least 70, so the verdict does not move while the
      // score counts up.
      double scoreW = Math.Max(70, Ui.Text(result.Points.ToString(), 46, FontWeight.Black,
          Look.Blue, double.PositiveInfinity, TextAlignment.Left, false).Width);
      double vx = Pad + scoreW + 20;
      var verdict = Ui.Text(Strings.Verdict(result.Points), 19, FontWeight.SemiBold, Look.Text, align: TextAlignment.Left);
      dc.DrawText(verdict, new Point(LX(vx, verdict.Width), fy + 14));
      string unit = Strings.Summary(result);
      string tUnit = Strings.TimeSummary(result);
      string sub = unit + (tUnit != null ? " · " + tUnit : "");
      // The summary width leaves 180 units for the Next button at the trailing edge.
      double subW = _cw - Pad - vx - 180;
      var subT = Ui.Text(sub, 14, color: Look.Secondary, maxWidth: subW, align: TextAlignment.Start, maxLines: 2);
      dc.DrawText(subT, new Point(LX(vx, subW), fy + 42));
      string nextLabel = Strings.Raw(s.IsLastDailyRound ? "play.seeResults" : "play.next");
      double nextW = Ui.Text(nextLabel, 15, FontWeight.SemiBold, Colors.White, align: TextAlignment.Left).Width + 44;
      PrimaryButton(dc, _cw - Pad - nextW, fy + 22, nextLabel, Model.Next);
    } else {
      var hint = Ui.Text(Hint(s), 12, color: Look.Secondary, maxWidth: _cw - Pad * 2 - 140,
          align: TextAlignment.Start, maxLines: 2);
      dc.DrawText(hint, new Point(LX(Pad, _cw - Pad * 2 - 140), fy + 32 - hint.Height / 2));
      // Timed Spot has no Done button; Bezier while still drawing keeps it disabled until the pen
      // has two points, the same rules the Return key follows.
      if (kind != ChallengeKind.Spot || !s.SpotTimed) {
        bool needsMark = kind == ChallengeKind.Bezier && s.BezierDrawing && s.Pen.Count < 2;
        string done = Strings.Raw("play.done");
        double dw = Ui.Text(done, 15, FontWeight.SemiBold, Colors.White, align: TextAlignment.Left).Width + 44;
        PrimaryButton(dc, _cw - Pad - dw, fy + 12, Strings.Raw("play.done"), Model.Submit, enabled: !needsMark);
      }
    }
  }

  static string Hint(Session s) => s.Puzzle.Kind switch {
    ChallengeKind.Colour => Strings.Raw("hint.colour"),
    ChallengeKind.Spot => Strings.Raw(s.SpotTimed ? "hint.spotTimed" : "hint.spotLives"),
    ChallengeKind.Spacing => Strings.Raw("hint.spacing"),
    ChallengeKind.Kern => Strings.Raw("hint.kern"),
    ChallengeKind.Bezier => Strings.Raw(s.BezierDrawing ? "hint.bezierDraw" : "hint.bezierAdjust"),
    _ => Strings.Raw("hint.default")
  };

  void DrawCountdown(DrawingContext dc, Session s, double limit, Rect paper) {
    // Once a result exists its seconds freeze the bar; otherwise elapsed time is live.
    double elapsed = s.Result?.Seconds ?? s.Elapsed(_now);
    // Example: limit 20 and elapsed 16.3 leave 3.7, which is below 5 and turns red, fills 18.5 %
    // of the bar, and shows ceil(3.7) = 4.
    double left = Math.Max(0, limit - elapsed);
    bool low = left < 5;
    // 56 units are kept to the right of the bar for the seconds label.
    var bar = new Rect(paper.X + 24, paper.Y + 10, paper.Width - 48 - 56, 8);
    dc.DrawGeometry(Look.B(Look.Hairline), null, Ui.Rounded(bar, 4));
    // The fill never shrinks below 8 units, so a rounded sliver stays visible at zero.
    var fill = new Rect(bar.X, bar.Y, Math.Max(8, bar.Width * left / limit), 8);
    dc.DrawGeometry(low ? Look.B(Colors.Red) : Look.BrandH(), null, Ui.Rounded(fill, 4));
    var t = Ui.Text(Strings.T("time.seconds", ("n", (int)Math.Ceiling(left))), 13, FontWeight.Bold,
        low ? Colors.Red : Look.Secondary, double.PositiveInfinity, TextAlignment.Left, false);
    dc.DrawText(t, new Point(bar.Right + 12, bar.Center.Y - t.Height / 2));
  }

  /// <summary>The first-time demo: a looping cursor run beside the challenge's instructions.</summary>
  void DrawIntro(DrawingContext dc, Session s, Rect paper) {
    var kind = s.Puzzle.Kind;
    // A new demo is made when none exists or the kind changed, so the demo matches the current
    // challenge.
    if (_demo == null || _demoKind != kind) {
      _demo = new DemoDriver(kind, Model.Settings);
      _demoKind = kind;
    }
    // The paper is repainted so the intro covers the real board drawn underneath.
    dc.DrawRectangle(Look.B(Look.Paper), Look.Pen(Look.Hairline), new RoundedRect(paper, 18));

    double cardW = 252 * 1.6, cardH = 154 * 1.6; // 403.2 x 246.4
    // The text column is at most 260 wide and shrinks on narrow canvases.
    double textW = Math.Min(260, paper.Width - cardW - 66), gap = 26;
    // The card, gap and text column together are centred within the paper.
    double gx = Pad + (paper.Width - (cardW + gap + textW)) / 2;
    var card = new Rect(LX(gx, cardW), paper.Y + (paper.Height - cardH) / 2, cardW, cardH);
    dc.DrawRectangle(Look.B(Look.Paper), Look.Pen(Look.Hairline), new RoundedRect(card, 12),
        new BoxShadows(new BoxShadow { OffsetY = 6, Blur = 14, Color = Look.A(Colors.Black, Look.Dark ? 0.45 : 0.12) }));
    using (dc.PushGeometryClip(Ui.Rounded(card, 12)))
    using (dc.PushTransform(Matrix.CreateScale(0.56, 0.56) * Matrix.CreateTranslation(card.X, card.Y))) {
      _demo.Board.Draw(dc, _now, interactive: false);
      DrawCursor(dc, _demo.Cursor, _demo.Pressed);
      if (_demo.ShownPoints is { } pts) {
        double pop = Ui.EaseOut((_now - _demo.ShownAt) / 0.3);
        var ft = Ui.Text(pts.ToString(), 26, FontWeight.Black, Colors.White,
            double.PositiveInfinity, TextAlignment.Left, false);
        // The points pill is centred at x = 360 in demo-board coordinates and fades in over 0.3
        // seconds.
        var pill = new Rect(360 - (ft.Width + 60) / 2, 24, ft.Width + 60, 44);
        using (dc.PushOpacity(pop)) {
          dc.DrawRectangle(Look.B(Look.Correct), null, new RoundedRect(pill, 22),
              new BoxShadows(new BoxShadow { OffsetY = 4, Blur = 8, Color = Look.A(Colors.Black, 0.25) }));
          DrawGlyph(dc, Glyph.Check, new Rect(pill.X + 14, pill.Center.Y - 11, 22, 22), Colors.White);
          dc.DrawText(ft, new Point(pill.X + 42, pill.Center.Y - ft.Height / 2));
        }
      }
    }

    // the text column beside the demo card
    double tx = gx + cardW + gap, ty = paper.Y + 30;
    var head = Ui.Text(Strings.Raw("intro.title"), 12, FontWeight.Bold, Look.Secondary, align: TextAlignment.Left);
    dc.DrawText(head, new Point(LX(tx, head.Width), ty));
    ty += 26;
    KindBadge(dc, kind, new Rect(LX(tx, 32), ty, 32, 32));
    var title = Ui.Text(Strings.KindTitle(kind), 22, FontWeight.SemiBold, Look.Text, align: TextAlignment.Left);
    dc.DrawText(title, new Point(LX(tx + 42, title.Width), ty + 16 - title.Height / 2));
    ty += 44;
    var instr = Ui.Text(Strings.Raw("kind." + Kinds.Raw(kind) + ".instruction"), 14, color: Look.Text,
        maxWidth: textW, align: TextAlignment.Start);
    dc.DrawText(instr, new Point(LX(tx, textW), ty));
    ty += instr.Height + 12;
    // Three tips are read from keys tip1 to tip3 for the kind, each with an accent bullet.
    for (int i = 1; i <= 3; i++) {
      var tip = Ui.Text(Strings.Raw($"kind.{Kinds.Raw(kind)}.tip{i}"), 12, color: Look.Secondary,
          maxWidth: textW - 22, align: TextAlignment.Start);
      // The bullet's centre is mirrored about _cw directly in RTL, like other point positions.
      dc.DrawEllipse(Look.B(Look.Accent), null, new Point(Strings.Rtl ? _cw - tx - 5 : tx + 5, ty + 8), 3.5, 3.5);
      dc.DrawText(tip, new Point(LX(tx + 22, textW - 22), ty));
      ty += tip.Height + 8;
    }
    var start = Ui.Text(Strings.Raw("intro.start"), 15, FontWeight.SemiBold, Colors.White, align: TextAlignment.Left);
    // The start button follows the tips but is never placed lower than 30 units above the paper
    // bottom.
    PrimaryButton(dc, tx, Math.Min(paper.Bottom - 30 - 42, ty + 10), Strings.Raw("intro.start"),
        Model.DismissIntro, width: start.Width + 56);
  }

  /// <summary>
  /// The cursor: a chunky black arrow with a thick white stroke. The tip is
  /// the hotspot.
  /// </summary>
  static void DrawCursor(DrawingContext dc, P at, bool pressed) {
    // While pressed, an accent halo of radius 23 surrounds the cursor and the arrow shrinks to 88
    // %.
    if (pressed) dc.DrawEllipse(Look.B(Look.Accent, 0.3), null, Ui.Pt(at), 23, 23);
    double s = pressed ? 0.88 : 1, w = 22 * s, h = 33 * s;
    double x = at.X, y = at.Y;
    // The polygon starts at the tip, so at is the hotspot and the arrow hangs down and right from
    // it.
    var arrow = Ui.Poly([new P(x, y), new P(x, y + h * 0.86), new P(x + w * 0.28, y + h * 0.64),
        new P(x + w * 0.48, y + h), new P(x + w * 0.66, y + h * 0.93), new P(x + w * 0.47, y + h * 0.58),
        new P(x + w * 0.86, y + h * 0.58)]);
    dc.DrawGeometry(Brushes.Black, Look.Pen(Colors.White, 2.4, lineJoin: PenLineJoin.Round), arrow);
  }

  // ---- results ----

  void DrawResults(DrawingContext dc) {
    string day = Model.ResultsDay;
    // Without a known day the screen switches home and draws nothing more this frame.
    if (day == null || !Model.History.Days.TryGetValue(day, out var result)) { Model.GoHome(); return; }

    // back
    double topY = 16;
    var back = Ui.Text(Strings.Raw("play.home"), 13, FontWeight.SemiBold, Look.Secondary, align: TextAlignment.Left);
    var backBox = new Rect(LX(Pad - 6, back.Width + 30), topY + 4, back.Width + 30, 32);
    if (Hovered(backBox)) dc.DrawGeometry(Look.B(Look.Hairline), null, Ui.Rounded(backBox, 16));
    DrawGlyph(dc, Glyph.Chevron, new Rect(Strings.Rtl ? backBox.Right - 18 : backBox.X + 8,
        backBox.Center.Y - 5, 8, 10), Look.Secondary);
    dc.DrawText(back, new Point(Strings.Rtl ? backBox.X + 6 : backBox.X + 22, backBox.Center.Y - back.Height / 2));
    AddHit(backBox, Model.GoHome);

    // The total
    int total = (int)Math.Round(Counting(result.Total, Model.ScreenSince, 1.2));
    // The total counts up over 1.2 seconds, slower than the home score.
    DrawGradientText(dc, total.ToString(), 96, FontWeight.Black, Pad, 56);
    double scoreW = Math.Max(110, Ui.Text(result.Total.ToString(), 96, FontWeight.Black,
        Look.Blue, double.PositiveInfinity, TextAlignment.Left, false).Width);
    double vx = Pad + scoreW + 28;
    var verdict = Ui.Text(Strings.Verdict(result.Total), 34, FontWeight.Bold, Look.Text, align: TextAlignment.Left);
    dc.DrawText(verdict, new Point(LX(vx, verdict.Width), 82));
    // Planned sets of seven get their own title wording; any other count uses the other wording.
    string when = Strings.Raw(result.Planned == 7 ? "results.seven" : "results.six");
    // The timing suffix is added only when the result has total seconds.
    string timing = result.TotalSeconds is { } ts ? " · ⏱ " + Strings.T("time.seconds", ("n", RoundResult.Clock(ts))) : "";
    var sub = Ui.Text(Strings.T("results.title", ("count", when), ("date", Strings.LongDate(result.Day)))
        + timing, 14, color: Look.Secondary, align: TextAlignment.Left);
    dc.DrawText(sub, new Point(LX(vx, sub.Width), 128));

    // a row for each challenge: badge, title, a bar out of 100, and the score.
    var card = new Rect(Pad, 196, _cw - Pad * 2, 40 + result.Rounds.Count * 40);
    DrawCard(dc, card, 18);
    for (int i = 0; i < result.Rounds.Count; i++) {
      var pr = result.Rounds[i];
      // Rows fade in and slide 24 units, each starting 0.08 seconds after the previous one.
      double shownI = ReduceMotion ? 1 : Ui.EaseOut((_now - Model.ScreenSince - 0.2 - 0.08 * i) / 0.45);
      double ry = card.Y + 20 + i * 40;
      using (dc.PushOpacity(shownI))
      using (dc.PushTransform(Matrix.CreateTranslation((1 - shownI) * 24 * (Strings.Rtl ? -1 : 1), 0))) {
        double lx = card.X + 22;
        KindBadge(dc, pr.Kind, new Rect(LX(lx, 28), ry, 28, 28));
        var title = Ui.Text(Strings.KindTitle(pr.Kind), 15, FontWeight.SemiBold, Look.Text,
            maxWidth: 100, align: TextAlignment.Start, maxLines: 1);
        dc.DrawText(title, new Point(LX(lx + 42, 100), ry + 14 - title.Height / 2));
        var bar = new Rect(LX(lx + 150, 150), ry + 10, 150, 8);
        dc.DrawGeometry(Look.B(Look.Hairline), null, Ui.Rounded(bar, 4));
        // Bar fills start 0.25 seconds after the screen appears and take 0.7 seconds.
        double fa = ReduceMotion ? 1 : Ui.EaseOut((_now - Model.ScreenSince - 0.25 - 0.08 * i) / 0.7);
        // Example: 64 points fully grown gives 150 * 0.64 = 96 units; the width never drops below
        // 6.
        double bw = Math.Max(6, 150 * pr.Points / 100.0 * fa);
        // In RTL the fill grows from the bar's right end.
        dc.DrawGeometry(Look.BrandH(), null, Ui.Rounded(new Rect(Strings.Rtl ? bar.Right - bw : bar.X, bar.Y, bw, 8), 4));
        var score = Ui.Text(pr.Points.ToString(), 17, FontWeight.Bold, Look.Text,
            double.PositiveInfinity, TextAlignment.Left, false);
        // The score is right-aligned so it ends at lx + 346.
        dc.DrawText(score, new Point(LX(lx + 310 + 36 - score.Width, score.Width), ry + 14 - score.Height / 2));
        string unit = Strings.Summary(pr);
        string tUnit = Strings.TimeSummary(pr);
        string sub2 = unit + (tUnit != null ? " · " + tUnit : "");
        double subW = card.Width - Pad - 360;
        var unitT = Ui.Text(sub2, 12, color: Look.Secondary,
            maxWidth: subW, align: TextAlignment.Start, maxLines: 1);
        dc.DrawText(unitT, new Point(LX(lx + 360, subW), ry + 14 - unitT.Height / 2));
      }
    }

    double actionY = card.Bottom + 22;
    // One tile character per round, chosen by Score.Tile from the points, joined into one string.
    var tiles = Ui.Text(string.Concat(result.Rounds.Select(r => Score.Tile(r.Points))),
        22, FontWeight.Normal, Look.Text, double.PositiveInfinity, TextAlignment.Left, false);
    dc.DrawText(tiles, new Point(LX(Pad, tiles.Width), actionY + 4));
    int streak = Model.History.Streak(Model.Today);
    // Here the streak appears only above 1, whereas home shows it from 1.
    if (streak > 1) {
      var n = Ui.Text(Strings.T("home.streak", ("n", streak)), 13, FontWeight.SemiBold, Look.Orange, align: TextAlignment.Left);
      dc.DrawText(n, new Point(LX(Pad + tiles.Width + 16, n.Width), actionY + 12));
    }
    double btnW = Ui.Text(Strings.Raw("results.done"), 15, FontWeight.SemiBold, Colors.White, align: TextAlignment.Left).Width + 44;
    PrimaryButton(dc, _cw - Pad - btnW, actionY, Strings.Raw("results.done"), Model.GoHome);
    var copyT = Ui.Text(Strings.Raw(_copied ? "home.copied" : "home.copy"), 14,
        FontWeight.SemiBold, Look.Accent, align: TextAlignment.Left);
    // The copy button is placed 12 units before the done button, sized from its own label width
    // plus 36.
    SecondaryButton(dc, _cw - Pad - btnW - 12 - (copyT.Width + 36), actionY + 2,
        Strings.Raw(_copied ? "home.copied" : "home.copy"), () => {
          Copy?.Invoke(Strings.ShareText(result));
          _copied = true;
        });

    // The key comes from ScreenSince, so one burst per visit to the screen. Example: ScreenSince
    // 45.67 gives -1 - 456 = -457.
    if (result.Total >= 80 && _confettiSeed != -1 - (int)(Model.ScreenSince * 10)) {
      _confettiSeed = -1 - (int)(Model.ScreenSince * 10);
      _confettiAt = _now;
    }
  }

  /// <summary>Brand-coloured confetti: pieces thrown up from the bottom, falling back and fading out.</summary>
  void DrawConfetti(DrawingContext dc) {
    double elapsed = _now - _confettiAt;
    var colours = new[] { Look.Violet, Look.Blue, Look.Cyan, Colors.White,
      Color.FromRgb(0xFF, 0xC7, 0x40), Color.FromRgb(0xFF, 0x6B, 0x9E) };
    // The generator is reseeded with the same seed every frame, so each piece draws the same
    // values each time and only elapsed moves it; the draw order per piece must stay fixed.
    var rng = new SeededGenerator((uint)_confettiSeed * 7919ul + 17ul);
    // Opacity stays full for 1.6 seconds, then falls linearly to zero at 2.4.
    double fade = elapsed < 1.6 ? 1 : Math.Max(0, 1 - (elapsed - 1.6) / 0.8);
    using (dc.PushOpacity(fade)) {
      const int n = 90;
      for (int i = 0; i < n; i++) {
        // Launch angles between -2.15 and -1 radians point upward, since y grows downward, fanning
        // out from the bottom centre.
        double a0 = rng.Double(-2.15, -1);
        double speed = rng.Double(420, 860);
        double rot = rng.Double(-9, 9);
        double size = rng.Double(5, 10);
        var col = colours[rng.Int(0, colours.Length - 1)];
        bool circle = rng.Bool();
        double x = _cw * 0.5 + Math.Cos(a0) * speed * elapsed * 0.9;
        // Pieces start at 95 % of the height and follow a parabola: the 560 * elapsed² term pulls
        // them back down.
        double y = _ch * 0.95 + Math.Sin(a0) * speed * elapsed + 560 * elapsed * elapsed;
        // Rotation is applied before translation, so each piece spins about its own centre.
        var xform = Matrix.CreateRotation(rot * elapsed) * Matrix.CreateTranslation(x, y);
        using (dc.PushTransform(xform)) {
          // Circles are drawn as ellipses of radii size/4 by size/2; the other pieces are size by
          // size/2 rectangles.
          if (circle) dc.DrawEllipse(Look.B(col), null, new Point(0, 0), size / 4, size / 2);
          else dc.FillRectangle(Look.B(col), new Rect(-size / 2, -size / 4, size, size / 2));
        }
      }
    }
  }

  // ---- input ----

  Point Canvas(PointerEventArgs e) {
    // Drawing only scales and never offsets, so dividing by _scale turns control pixels into
    // design units.
    var p = e.GetPosition(this);
    return new Point(p.X / _scale, p.Y / _scale);
  }

  /// <summary>
  /// Inverse of the board translation in DrawPlay: subtracts the board's left edge and the paper
  /// top.
  /// </summary>
  P BoardPoint(Point c) => new(c.X - _boardX, c.Y - _boardRect.Y);

  void UpdateCursor() {
    var cur = StandardCursorType.Arrow;
    // An enabled hit gives a hand; otherwise, on the play screen with no intro, the board picks
    // the cursor for the point under the pointer.
    if (_hits.Any(h => h.Enabled && h.Rect.Contains(_mouse))) cur = StandardCursorType.Hand;
    else if (Model.Screen == AppModel.ScreenKind.Play && Model.Session is { ShowIntro: false } &&
        _boardRect.Contains(_mouse) && _board is { }) cur = _board.Cursor(BoardPoint(_mouse));
    if (_cursorType != cur) { _cursorType = cur; Cursor = new Cursor(cur); }
  }

  protected override void OnPointerPressed(PointerPressedEventArgs e) {
    base.OnPointerPressed(e);
    InvalidateVisual();
    // Taking focus on press lets key events reach this control.
    Focus();
    var c = Canvas(e);
    _mouse = c;
    // The topmost hit is chosen, disabled ones included, so a press on a disabled button is
    // consumed without starting a board drag.
    _pressedHit = _hits.LastOrDefault(h => h.Rect.Contains(c));
    // Capturing keeps the release coming here even if the pointer leaves the control.
    if (_pressedHit != null) { e.Pointer.Capture(this); return; }
    if (Model.Screen == AppModel.ScreenKind.Play && Model.Session is { ShowIntro: false } &&
        _boardRect.Contains(c) && _board is { } b) {
      _dragging = true;
      _moved = false;
      _dragStart = BoardPoint(c);
      // Down is followed by a zero-length Move, so the board handles the starting point as it
      // would any drag step.
      b.Down(_dragStart, e.KeyModifiers);
      b.Move(_dragStart, _dragStart, e.KeyModifiers);
      e.Pointer.Capture(this);
    }
  }

  protected override void OnPointerMoved(PointerEventArgs e) {
    base.OnPointerMoved(e);
    InvalidateVisual();
    var c = Canvas(e);
    _mouse = c;
    // Hover gets null when the pointer is outside the paper.
    _board?.Hover(_boardRect.Contains(c) ? BoardPoint(c) : null);
    if (_dragging && _board != null) {
      var at = BoardPoint(c);
      // A move of more than 2 board units turns the press into a drag.
      if (at.Distance(_dragStart) > 2) _moved = true;
      _board.Move(_dragStart, at, e.KeyModifiers);
    }
  }

  protected override void OnPointerReleased(PointerReleasedEventArgs e) {
    base.OnPointerReleased(e);
    InvalidateVisual();
    var c = Canvas(e);
    if (_pressedHit is { } pressed) {
      _pressedHit = null;
      // The action runs only if the hit is enabled and the pointer is still inside it, so sliding
      // off a button cancels it.
      if (pressed.Enabled && pressed.Rect.Contains(c)) {
        _copied = false;
        pressed.Action();
      }
    } else if (_dragging && _board != null) {
      _dragging = false;
      _board.Up();
      // The tap goes through Click after Up has ended the drag.
      if (!_moved) _board.Click(BoardPoint(c)); // a press that never moved is a plain tap
    }
    // Capture is released in every case, including a release that did nothing.
    e.Pointer.Capture(null);
  }

  protected override void OnPointerExited(PointerEventArgs e) {
    base.OnPointerExited(e);
    // Resetting to the sentinel clears hover states and recentres the eye.
    _mouse = new Point(-1, -1);
    _board?.Hover(null);
  }

  protected override void OnKeyDown(KeyEventArgs e) {
    base.OnKeyDown(e);
    InvalidateVisual();
    // Control or Meta both count, so the Command key works as well.
    bool ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
    // Shift makes each arrow-key nudge 10 units instead of 1.
    double step = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? 10 : 1;
    var s = Model.Session;

    switch (e.Key) {
      case Key.Escape:
        // On home, Escape breaks out and then stops at the play-screen check below.
        if (Model.Screen == AppModel.ScreenKind.Home) break;
        Model.GoHome();
        e.Handled = true;
        return;
      case Key.Return:
        // Return takes the main action of the screen: on home it opens results if today is
        // complete, otherwise starts the daily set.
        if (Model.Screen == AppModel.ScreenKind.Home) {
          if (Model.TodayResult?.IsComplete ?? false) Model.ShowResults(Model.Today);
          else Model.StartDaily();
        } else if (Model.Screen == AppModel.ScreenKind.Results) Model.GoHome();
        else if (s != null) {
          // During play it dismisses the intro, goes to the next round after a reveal, or submits,
          // skipping timed Spot and Bezier drawing with fewer than two pen points.
          if (s.ShowIntro) Model.DismissIntro();
          else if (s.IsRevealed) Model.Next();
          else if (s.Puzzle.Kind != ChallengeKind.Spot || !s.SpotTimed)
            if (!s.BezierDrawing || s.Pen.Count >= 2 || s.Puzzle.Kind != ChallengeKind.Bezier) Model.Submit();
        }
        e.Handled = true;
        return;
      case Key.F11:
        ToggleFullScreen?.Invoke();
        e.Handled = true;
        return;
    }
    // The keys below only act on the play screen with a session.
    if (s == null || Model.Screen != AppModel.ScreenKind.Play) return;
    switch (e.Key) {
      case Key.Left: s.Nudge(-step, 0); e.Handled = true; break;
      case Key.Right: s.Nudge(step, 0); e.Handled = true; break;
      case Key.Up: s.Nudge(0, -step); e.Handled = true; break;
      case Key.Down: s.Nudge(0, step); e.Handled = true; break;
      case Key.Tab: s.SelectNext(); e.Handled = true; break;
      case Key.Back: case Key.Delete: s.UndoPen(); e.Handled = true; break;
      // SpaceHeld stays true until OnKeyUp sees Space released.
      case Key.Space: s.SpaceHeld = true; e.Handled = true; break;
      case Key.A when ctrl: s.SelectAll(); e.Handled = true; break;
      case Key.Z when ctrl: s.UndoPen(); e.Handled = true; break;
    }
  }

  protected override void OnKeyUp(KeyEventArgs e) {
    base.OnKeyUp(e);
    InvalidateVisual();
    if (e.Key == Key.Space) {
      var s = Model.Session;
      if (s != null) { s.SpaceHeld = false; e.Handled = true; }
    }
  }

  /// <summary>
  /// A clickable rectangle from the last frame; as a record, it compares by value.
  /// </summary>
  sealed record Hit(Rect Rect, Action Action, bool Enabled = true);
}
