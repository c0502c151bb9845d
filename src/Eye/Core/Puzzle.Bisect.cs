using System;
using System.Collections.Generic;
using System.Linq;

namespace Eye.Core;

/// <summary>
/// Find the middle of a shape. The guide may be a straight segment or any
/// curved polyline, with either or no ends marked, and optionally dashed.
/// </summary>
public sealed class BisectPuzzle : Puzzle
{
    public enum Shape { Straight, Arc, Wave, Zigzag, Bend }
    public enum Ends { Plain, UnevenDots, Fins }

    public override ChallengeKind Kind => ChallengeKind.Bisect;

    public readonly Shape LineKind;
    /// <summary>The guide as a polyline, endpoints at its ends.</summary>
    public readonly List<P> Points;
    /// <summary>
    /// Cumulative arclength: _along[i] is the length from Points[0] to Points[i]. It starts at 0,
    /// ends at Length and never decreases, which the binary search relies on.
    /// </summary>
    readonly List<double> _along;
    public readonly Ends EndsKind;
    public readonly bool SwapEnds;
    public readonly double StartT;
    public readonly double Weight;
    public readonly bool Dashed;

    public P A => Points[0];
    public P B => Points[^1];
    public double Length => _along[^1];

    /// <summary>Point at fraction 0–1 of the way along the guide's arclength.</summary>
    public P PointAt(double t)
    {
        double d = Math.Min(Math.Max(t, 0), 1) * Length;
        // Find the segment containing d by binary search over cumulative lengths.
        int lo = 0, hi = _along.Count - 1;
        // Keeps _along[lo] <= d and ends with hi = lo + 1. Points always has at least two entries,
        // so hi starts above lo.
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (_along[mid] <= d) lo = mid; else hi = mid;
        }
        double seg = _along[hi] - _along[lo];
        // Repeated points make a zero-length segment, and f is then 0.
        double f = seg > 0 ? (d - _along[lo]) / seg : 0;
        return new P(
            Points[lo].X + (Points[hi].X - Points[lo].X) * f,
            Points[lo].Y + (Points[hi].Y - Points[lo].Y) * f);
    }

    /// <summary>Unit tangent at fraction t, estimated by a small step.</summary>
    public P Tangent(double t)
    {
        // The step is 0.003 of the length on each side, shortened at the ends. If both samples
        // coincide, the result is (0, 0).
        var p0 = PointAt(Math.Max(0, t - 0.003));
        var p1 = PointAt(Math.Min(1, t + 0.003));
        double dx = p1.X - p0.X, dy = p1.Y - p0.Y;
        double len = Math.Max(1e-9, P.Hypot(dx, dy));
        return new P(dx / len, dy / len);
    }

    /// <summary>Fraction nearest to an arbitrary point, by closest segment.</summary>
    public double TNearest(P p)
    {
        double best = double.PositiveInfinity, bestT = 0;
        for (int i = 0; i < Points.Count - 1; i++)
        {
            var a = Points[i]; var b = Points[i + 1];
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            double f = len2 > 0 ? ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2 : 0;
            f = Math.Min(1, Math.Max(0, f));
            double d = P.Hypot(p.X - (a.X + f * dx), p.Y - (a.Y + f * dy));
            if (d < best) { best = d; bestT = _along[i] + f * (_along[i + 1] - _along[i]); }
        }
        // On a tie, the earlier segment is kept. Clamping to 0.03–0.97 maps a point at or past an
        // end to just inside the guide.
        return Math.Min(0.97, Math.Max(0.03, bestT / Length));
    }

    /// <summary>How far a point is from the true middle, measured along the
    /// line — fraction error times total length, so blots on short and long
    /// lines are judged on the same scale.</summary>
    public double Error(double t) => Math.Abs(t - 0.5) * Length;

    public BisectPuzzle(SeededGenerator rng)
    {
        // Straight is listed twice, so it comes up 2 times in 6.
        var kind = rng.Pick(Shape.Straight, Shape.Straight, Shape.Arc, Shape.Wave, Shape.Zigzag, Shape.Bend);
        List<P>? pts = null;
        // Each try draws a new shape and a rotation of up to ±0.6 rad. A try whose rotated box
        // doesn't fit inside a 56 px margin is skipped.
        for (int tries = 0; tries < 80; tries++)
        {
            var raw = MakeShape(kind, rng);
            double ang = rng.Double(-0.6, 0.6);
            var rot = raw.Select(q => new P(q.X * Math.Cos(ang) - q.Y * Math.Sin(ang),
                                            q.X * Math.Sin(ang) + q.Y * Math.Cos(ang))).ToList();
            double minX = rot.Min(q => q.X), maxX = rot.Max(q => q.X);
            double minY = rot.Min(q => q.Y), maxY = rot.Max(q => q.Y);
            const double m = 56;
            if (maxX - minX > Board.Width - 2 * m || maxY - minY > Board.Height - 2 * m) continue;
            // These ranges keep the box's left edge at m or more and its right edge at Board.Width
            // − m or less. The check above keeps the range from being empty.
            double ox = rng.Double(m - minX, Board.Width - m - maxX);
            double oy = rng.Double(m - minY, Board.Height - m - maxY);
            pts = rot.Select(q => new P(q.X + ox, q.Y + oy)).ToList();
            break;
        }
        bool fitted = pts != null;
        pts ??= new List<P> { new(160, 220), new(560, 220) };

        var along = new List<double> { 0 };
        for (int i = 1; i < pts.Count; i++)
            along.Add(along[i - 1] + P.Hypot(pts[i].X - pts[i - 1].X, pts[i].Y - pts[i - 1].Y));

        // On fallback the 400 px straight line replaces the drawn shape, so LineKind becomes
        // Straight to match it.
        LineKind = fitted ? kind : Shape.Straight;
        Points = pts!;
        _along = along;
        EndsKind = rng.Pick(Ends.Plain, Ends.UnevenDots, Ends.Fins);
        SwapEnds = rng.Bool();
        Weight = rng.Pick(2.0, 3.0, 5.0, 8.0);
        Dashed = rng.Int(0, 3) == 0;
        // Start well away from the middle, on either side.
        StartT = rng.Sign() > 0 ? rng.Double(0.6, 0.78) : rng.Double(0.22, 0.4);
    }

    // The raw shapes are centred on the origin in a loose box; the caller
    // rotates, measures exactly, then fits — so placement never needs to
    // predict a shape's extent.
    static List<P> MakeShape(Shape kind, SeededGenerator rng)
    {
        // 121 samples from t = 0 to 1 inclusive give 120 segments. Arclength is then measured
        // along this polyline, not along the true curve.
        List<P> Cubic(P p0, P c0, P c1, P p1) =>
            Enumerable.Range(0, 121).Select(i => BezierPuzzle.Point(p0, c0, c1, p1, i / 120.0)).ToList();
        double len = rng.Double(320, 560);
        switch (kind)
        {
            case Shape.Straight:
            {
                return new List<P> { new(-len / 2, 0), new(len / 2, 0) };
            }
            case Shape.Arc:
            {
                double bulge = rng.Sign() * len * rng.Double(0.18, 0.4);
                double shift = len * rng.Double(-0.3, 0.3);
                // When both controls share a height h, a cubic's midpoint sits at 0.75h. Since
                // 1.33 × 0.75 ≈ 1, the arc's middle lies about bulge from the chord.
                return Cubic(new P(-len / 2, 0), new P(-len / 6 + shift, -bulge * 1.33), new P(len / 6 + shift, -bulge * 1.33), new P(len / 2, 0));
            }
            case Shape.Wave:
            {
                double bulge = rng.Sign() * len * rng.Double(0.18, 0.32);
                // Opposite-sign controls make an S. The midpoint height is 0.375 × (c0.Y + c1.Y) =
                // 0, so the curve crosses the chord halfway through.
                var c0 = new P(-len / 6 + rng.Double(-40, 40), -bulge * 1.6);
                var c1 = new P(len / 6 + rng.Double(-40, 40), bulge * 1.6);
                return Cubic(new P(-len / 2, 0), c0, c1, new P(len / 2, 0));
            }
            case Shape.Zigzag:
            {
                int legs = rng.Int(3, 4);
                double amp = rng.Double(40, 90);
                var pts = new List<P>();
                for (int i = 0; i <= legs; i++)
                {
                    // The ends stay at ±len/2 and inner corners shift by up to 25 px. Heights
                    // alternate, starting at +amp/2.
                    double x = -len / 2 + len * i / legs + (i == 0 || i == legs ? 0 : rng.Double(-25, 25));
                    pts.Add(new P(x, i % 2 == 0 ? amp / 2 : -amp / 2));
                }
                return pts;
            }
            default: // Bend — one corner off the ruled line, not a smooth curve.
            {
                double cornerAt = rng.Double(0.22, 0.42);
                double cornerSide = rng.Bool() ? 1 : -1;
                double endOffset = cornerSide > 0 ? 0 : len;
                // cornerAt is measured from the left end when cornerSide is 1, and from the right
                // end otherwise. With len 400 and cornerAt 0.3 this gives x = −80 or 80. The clamp
                // keeps the corner at least 60 px from each end in x.
                double cx = -len / 2 + len * cornerAt * cornerSide + endOffset;
                double cornerX = Math.Min(len / 2 - 60, Math.Max(-len / 2 + 60, cx));
                double cy = rng.Sign() * rng.Double(90, 170);
                // The far end sits up to 40 px off level, even before rotation.
                double endY = rng.Double(-40, 40);
                return new List<P> { new(-len / 2, 0), new(cornerX, cy), new(len / 2, endY) };
            }
        }
    }
}
