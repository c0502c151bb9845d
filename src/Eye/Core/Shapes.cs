/*
 * Each piece and frame shape is reduced to a polygon fitted inside a rect. The shape's centre and
 * its point-in-shape test are both computed from that polygon, which is rebuilt on every call.
 * CentrePuzzle uses Centre as its target and Contains to place the start.
 */
using static System.Math;

namespace Eye.Core;

/// The outlines of the piece and frame shapes, as polygons.
public static class Shapes
{
    public static bool IsSquare(this PieceShape s) =>
        s is PieceShape.Circle or PieceShape.Hexagon or PieceShape.Pentagon or PieceShape.Octagon
        or PieceShape.Star or PieceShape.Plus;

    /// <summary>
    /// Returns the enum name in lower case, except TriangleDown, which keeps its inner capital.
    /// </summary>
    public static string Raw(this PieceShape s) =>
        s == PieceShape.TriangleDown ? "triangleDown" : s.ToString().ToLowerInvariant();

    /// Triangles: the incentre (each vertex weighted by the length of the opposite side);
    /// everything else: the middle of the rect.
    public static P Centre(this PieceShape s, R r)
    {
        static double L(P u, P v) => P.Hypot(u.X - v.X, u.Y - v.Y);
        // The is-var pattern always matches and only binds the vertices. For rect (0,0,4,3) the
        // triangle is (2,0),(4,3),(0,3), with sides a=4 and b=c≈3.606, so the centre is (2,
        // ≈1.93), below the rect's middle at y=1.5.
        if (s is PieceShape.Triangle or PieceShape.TriangleDown && Polygon(s, r) is var v)
        {
            var a = L(v[1], v[2]);
            var b = L(v[2], v[0]);
            var c = L(v[0], v[1]);
            var d = a + b + c;
            return new P((a * v[0].X + b * v[1].X + c * v[2].X) / d, (a * v[0].Y + b * v[1].Y + c * v[2].Y) / d);
        }
        return new P(r.MidX, r.MidY);
    }

    /// Vertices in screen coordinates (y down); round outlines are approximated by 48 points.
    public static List<P> Polygon(this PieceShape s, R r)
    {
        switch (s)
        {
            case PieceShape.Rectangle or PieceShape.Rounded:
                return [new(r.MinX, r.MinY), new(r.MaxX, r.MinY), new(r.MaxX, r.MaxY), new(r.MinX, r.MaxY)];
            case PieceShape.Circle or PieceShape.Pill:
                // Circle and Pill give the same ellipse, touching all four rect edges. Angle 0 is
                // the rightmost point, and because y points down, the points run clockwise on
                // screen.
                return Enumerable.Range(0, 48).Select(i =>
                {
                    var a = i / 48.0 * 2 * PI;
                    return new P(r.MidX + Cos(a) * r.W / 2, r.MidY + Sin(a) * r.H / 2);
                }).ToList();
            case PieceShape.Triangle:
                return [new(r.MidX, r.MinY), new(r.MaxX, r.MaxY), new(r.MinX, r.MaxY)];
            case PieceShape.TriangleDown:
                return [new(r.MinX, r.MinY), new(r.MaxX, r.MinY), new(r.MidX, r.MaxY)];
            case PieceShape.Diamond:
                return [new(r.MidX, r.MinY), new(r.MaxX, r.MidY), new(r.MidX, r.MaxY), new(r.MinX, r.MidY)];
            case PieceShape.Hexagon:
                return Enumerable.Range(0, 6).Select(i =>
                {
                    var a = i / 6.0 * 2 * PI;
                    return new P(r.MidX + Cos(a) * r.W / 2, r.MidY + Sin(a) * r.H / 2);
                }).ToList();
            case PieceShape.Pentagon or PieceShape.Octagon:
            {
                var n = s == PieceShape.Pentagon ? 5 : 8;
                // The start angles put a vertex at top centre for the pentagon and give the
                // octagon a flat top edge, with vertices at −67.5° and −112.5°.
                var start = s == PieceShape.Pentagon ? -PI / 2 : -PI / 8 * 3;
                return Enumerable.Range(0, n).Select(i =>
                {
                    var a = start + (double)i / n * 2 * PI;
                    return new P(r.MidX + Cos(a) * r.W / 2, r.MidY + Sin(a) * r.H / 2);
                }).ToList();
            }
            case PieceShape.Star:
                return Enumerable.Range(0, 10).Select(i =>
                {
                    var a = i / 10.0 * 2 * PI - PI / 2;
                    // Ten points alternate between the outer radius and an inner radius scaled by
                    // 0.45, starting from the top.
                    var f = i % 2 == 0 ? 1.0 : 0.45;
                    return new P(r.MidX + Cos(a) * r.W / 2 * f, r.MidY + Sin(a) * r.H / 2 * f);
                }).ToList();
            // Plus, and any shape not matched above, becomes a cross whose arms are 36% of the
            // rect's width and height (1 − 2·0.32).
            default:
            {
                var x1 = r.MinX + r.W * 0.32;
                var x2 = r.MinX + r.W * (1 - 0.32);
                var y1 = r.MinY + r.H * 0.32;
                var y2 = r.MinY + r.H * (1 - 0.32);
                return [new(x1, r.MinY), new(x2, r.MinY), new(x2, y1),
                        new(r.MaxX, y1), new(r.MaxX, y2), new(x2, y2),
                        new(x2, r.MaxY), new(x1, r.MaxY), new(x1, y2),
                        new(r.MinX, y2), new(r.MinX, y1), new(x1, y1)];
            }
        }
    }

    /// Even-odd ray casting against the outline.
    public static bool Contains(this PieceShape s, P p, R r)
    {
        var v = s.Polygon(r);
        var hit = false;
        // j trails i, so each edge, including the closing edge from last to first, is tested once.
        // The half-open Y comparison counts a vertex on the ray's line for only one of its edges,
        // and because the edge must straddle that line, the divisor is never zero.
        for (int i = 0, j = v.Count - 1; i < v.Count; j = i++)
        {
            if (v[i].Y > p.Y != v[j].Y > p.Y &&
                p.X < (v[j].X - v[i].X) * (p.Y - v[i].Y) / (v[j].Y - v[i].Y) + v[i].X)
            {
                hit = !hit;
            }
        }
        return hit;
    }
}
