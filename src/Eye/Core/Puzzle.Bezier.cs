using System;
using System.Collections.Generic;
using System.Linq;

namespace Eye.Core;

/// <summary>
/// Match a curve by its handles. The curve runs through two to four anchors in
/// one to three cubic segments, smooth where two segments meet; the player moves
/// the handles, or draws the curve with the pen.
/// </summary>
public sealed class BezierPuzzle : Puzzle
{
    public override ChallengeKind Kind => ChallengeKind.Bezier;

    /// <summary>The points the curve passes through, in order.</summary>
    public readonly List<P> Anchors;
    /// <summary>Two handles a segment: the out-handle of anchor k, then the in-handle of anchor k + 1.</summary>
    public readonly List<P> Target;
    /// <summary>The player's handles at first: on the straight chord between the anchors.</summary>
    public readonly List<P> Start;

    BezierPuzzle(List<P> anchors, List<P> target)
    {
        Anchors = anchors;
        Target = target;
        // Handle i belongs to segment i / 2. Placing handles at thirds of the chord makes each
        // segment a straight line: anchors (120, 300) and (600, 300) give handles at x 280 and
        // 440.
        Start = Enumerable.Range(0, target.Count)
            .Select(i => P.Lerp(anchors[i / 2], anchors[i / 2 + 1], i % 2 == 0 ? 1 / 3.0 : 2 / 3.0)).ToList();
    }

    public static BezierPuzzle Make(SeededGenerator rng)
    {
        const double m = Board.Margin;
        // After 200 failed tries, the fixed single arch below is used.
        for (int tries = 0; tries < 200; tries++)
        {
            int count = rng.Int(2, 4);
            // The end anchors sit 40 px inside the margin and the anchors are evenly spaced. Inner
            // anchors shift by up to 20% of the spacing; with two anchors there is no shift.
            double span = (Board.Width - 2 * m - 80) / (count - 1);
            var anchors = Enumerable.Range(0, count)
                .Select(k => new P(m + 40 + span * k + (count == 2 ? 0 : rng.Double(-span * 0.2, span * 0.2)),
                                   rng.Double(m + 40, Board.Height - m - 40))).ToList();
            // One direction an anchor: an inner anchor's two handles lie on one line through it.
            var angles = anchors.Select(_ => rng.Double(-1.3, 1.3)).ToList();
            var target = new List<P>();
            for (int k = 0; k + 1 < count; k++)
            {
                double chord = anchors[k].Distance(anchors[k + 1]);
                double a = angles[k], b = angles[k + 1];
                // Angles within ±1.3 rad keep the cosine positive, so out-handles point right of
                // their anchor and in-handles point left. Each handle is 25–50% of its chord long.
                double lo = chord * rng.Double(0.25, 0.5), li = chord * rng.Double(0.25, 0.5);
                target.Add(new P(anchors[k].X + Math.Cos(a) * lo, anchors[k].Y + Math.Sin(a) * lo));
                target.Add(new P(anchors[k + 1].X - Math.Cos(b) * li, anchors[k + 1].Y - Math.Sin(b) * li));
            }
            var puzzle = new BezierPuzzle(anchors, target);
            var inside = new R(m, m, Board.Width - 2 * m, Board.Height - 2 * m);
            bool fits = target.All(h => inside.Contains(h)) && puzzle.Sample(target, 40).All(p => inside.Contains(p));
            // The straight start must be more than 12 px off on average, so a puzzle is never
            // nearly solved at the outset.
            if (fits && puzzle.Error(puzzle.Start, 40) > 12) return puzzle;
        }
        return new BezierPuzzle([new(120, 300), new(600, 300)], [new(240, 120), new(480, 120)]);
    }

    public static P Point(P p0, P c0, P c1, P p1, double t)
    {
        double u = 1 - t;
        double a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;
        return new P(a * p0.X + b * c0.X + c * c1.X + d * p1.X, a * p0.Y + b * c0.Y + c * c1.Y + d * p1.Y);
    }

    /// <summary>The handles with handle <paramref name="i"/> at <paramref name="to"/>, kept on the board.</summary>
    public List<P> Moving(int i, P to, List<P> handles)
    {
        var moved = handles.ToList();
        // Clamped to the whole board, not to the margin used when generating.
        moved[i] = new P(Math.Clamp(to.X, 0, Board.Width), Math.Clamp(to.Y, 0, Board.Height));
        return moved;
    }

    /// <summary>How far, in board pixels, the curve with these handles lies from the target on
    /// average: each sample's distance to the other curve, both ways.</summary>
    public double Error(List<P> handles, int samples) =>
        Distance(Sample(handles, samples), Sample(Target, samples));

    /// <summary>The same measure for a path drawn with the pen; 999 when it is not a curve.</summary>
    public double Error(List<PenAnchor> pen, bool closed)
    {
        if (pen.Count < 2) return 999;
        var drawn = new List<P>();
        // A closed path adds a segment from the last anchor back to the first.
        int segments = closed ? pen.Count : pen.Count - 1;
        for (int k = 0; k < segments; k++)
        {
            var (a, b) = (pen[k], pen[(k + 1) % pen.Count]);
            drawn.AddRange(Enumerable.Range(0, 40).Select(i => Point(a.Point, a.OutHandle, b.InHandle, b.Point, i / 39.0)));
        }
        return Distance(drawn, Sample(Target, 40));
    }

    /// <summary>
    /// handles must hold two entries per segment. samples must be at least 2, because with 1 the
    /// parameter t is 0 / 0.
    /// </summary>
    List<P> Sample(List<P> handles, int samples) =>
        Enumerable.Range(0, Anchors.Count - 1).SelectMany(k => Enumerable.Range(0, samples).Select(i =>
            Point(Anchors[k], handles[2 * k], handles[2 * k + 1], Anchors[k + 1], i / (samples - 1.0)))).ToList();

    /// <summary>
    /// Averaging both ways penalises a curve that covers only part of the target as well as one
    /// that strays past it. Neither list may be empty.
    /// </summary>
    static double Distance(List<P> a, List<P> b) =>
        (a.Average(p => ToPath(p, b)) + b.Average(p => ToPath(p, a))) / 2;

    // To the nearest point of the polyline through the samples.
    static double ToPath(P p, List<P> path)
    {
        double best = double.PositiveInfinity;
        for (int i = 0; i + 1 < path.Count; i++)
        {
            var (a, b) = (path[i], path[i + 1]);
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            // Clamping measures the distance to the segment rather than its infinite line. A
            // zero-length segment is measured to its start.
            double f = len2 > 0 ? Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2, 0, 1) : 0;
            best = Math.Min(best, P.Hypot(p.X - a.X - f * dx, p.Y - a.Y - f * dy));
        }
        return best;
    }
}
