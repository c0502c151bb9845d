/*
 * P is an immutable point or vector with sums, differences, distance and interpolation. R is an
 * axis-aligned rectangle stored as an origin plus a width and height, and its edges, middle,
 * containment, inset, offset, overlap and union are all derived from those four values.
 */
using static System.Math;

namespace Eye.Core;

public readonly record struct P(double X, double Y)
{
    public static readonly P Zero = new(0, 0);

    public static P operator +(P a, P b) => new(a.X + b.X, a.Y + b.Y);

    public static P operator -(P a, P b) => new(a.X - b.X, a.Y - b.Y);

    public double Distance(P o) => Hypot(X - o.X, Y - o.Y);

    /// <summary>
    /// At t = 0 this gives a, at t = 1 it gives b, and at t = 0.5 it gives the midpoint; a t
    /// outside 0..1 extends past the segment along the same line.
    /// </summary>
    public static P Lerp(P a, P b, double t) =>
        new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

    public static double Hypot(double x, double y) => double.Hypot(x, y);
}

public readonly record struct R(double X, double Y, double W, double H)
{
    public double MinX => X;

    public double MinY => Y;

    public double MaxX => X + W;

    public double MaxY => Y + H;

    public double MidX => X + W / 2;

    public double MidY => Y + H / 2;

    /// Min edges inclusive, max edges exclusive.
    public bool Contains(P p) => p.X >= MinX && p.X < MaxX && p.Y >= MinY && p.Y < MaxY;

    /// <summary>
    /// Every side moves in, so the width shrinks by 2·dx: (0,0,10,10).Inset(2,3) gives (2,3,6,4).
    /// </summary>
    public R Inset(double dx, double dy) => new(X + dx, Y + dy, W - 2 * dx, H - 2 * dy);

    public R Offset(double dx, double dy) => new(X + dx, Y + dy, W, H);

    /// Empty rects intersect nothing.
    public bool Intersects(R o) =>
        W > 0 && H > 0 && o.W > 0 && o.H > 0 &&
        MinX < o.MaxX && o.MinX < MaxX && MinY < o.MaxY && o.MinY < MaxY;

    public R Union(R o)
    {
        var x = Min(MinX, o.MinX);
        var y = Min(MinY, o.MinY);
        return new(x, y, Max(MaxX, o.MaxX) - x, Max(MaxY, o.MaxY) - y);
    }

    public static R Spanning(P a, P b) =>
        new(Min(a.X, b.X), Min(a.Y, b.Y), Abs(b.X - a.X), Abs(b.Y - a.Y));

    public static R Bounds(IEnumerable<P> points)
    {
        // The sequence is turned into a list once, so the four scans don't enumerate it again; an
        // empty sequence makes Min throw.
        var list = points.ToList();
        var minX = list.Min(p => p.X);
        var minY = list.Min(p => p.Y);
        return new(minX, minY, list.Max(p => p.X) - minX, list.Max(p => p.Y) - minY);
    }
}
