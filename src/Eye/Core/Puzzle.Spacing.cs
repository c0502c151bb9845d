using System;
using System.Collections.Generic;
using System.Linq;

namespace Eye.Core;

/// <summary>
/// Several parts of a whole put back where they came from, only their
/// spacing wrong. Parts keep their own order — nothing ever crosses anything.
/// </summary>
public sealed class SpacingPuzzle : Puzzle
{
    public readonly record struct Item(double Along, double Across, PieceShape Shape);

    public override ChallengeKind Kind => ChallengeKind.Spacing;

    public readonly List<Item> Items;
    public readonly bool Vertical;
    /// <summary>The centre line the parts run along.</summary>
    public readonly double Cross;
    /// <summary>Where each part's leading edge belongs, in order.</summary>
    public readonly List<double> Ideal;
    /// <summary>Where they start.</summary>
    public readonly List<double> Start;

    /// <summary>The outer two parts stay put — only the ones in between move.</summary>
    public IEnumerable<int> Movable => Enumerable.Range(1, Items.Count - 2);
    public bool IsMovable(int i) => i >= 1 && i <= Items.Count - 2;

    public double Extent => Vertical ? Board.Height : Board.Width;

    /// <summary>
    /// Span from the first leading edge to the last trailing edge, minus every part's length,
    /// shared over the count-1 gaps. With first edge 100, last edge 500, last length 40, lengths
    /// summing 200 and four parts: (500+40-100-200)/3 = 80.
    /// </summary>
    public double Gap => (Ideal[^1] + Items[^1].Along - Ideal[0] - Items.Sum(i => i.Along)) / (Items.Count - 1);

    /// <summary>
    /// The part's box with its leading edge at edge, centred across on Cross; Along and Across swap
    /// axes when Vertical.
    /// </summary>
    public R FrameOf(int i, double edge)
    {
        var it = Items[i];
        return Vertical
            ? new R(Cross - it.Across / 2, edge, it.Across, it.Along)
            : new R(edge, Cross - it.Across / 2, it.Along, it.Across);
    }

    /// <summary>How far the parts are, on average, from where they belong —
    /// across the movable ones only.</summary>
    public double Error(IReadOnlyList<double> edges)
    {
        // The outer two are left out of the average; with fewer than three items nothing is
        // movable and this is 0/0, NaN.
        var e = Movable.Select(i => Math.Abs(edges[i] - Ideal[i])).ToList();
        return e.Sum() / e.Count;
    }

    public SpacingPuzzle(SeededGenerator rng)
    {
        bool vertical = rng.Int(0, 2) == 0;
        int count = rng.Int(4, 5);
        var shapes = new[] { PieceShape.Rounded, PieceShape.Rectangle, PieceShape.Circle, PieceShape.Pill,
            PieceShape.Triangle, PieceShape.TriangleDown, PieceShape.Diamond, PieceShape.Hexagon,
            PieceShape.Star, PieceShape.Plus, PieceShape.Pentagon, PieceShape.Octagon };

        var items = new List<Item>();
        for (int k = 0; k < count; k++)
        {
            var shape = rng.Pick(shapes);
            if (Shapes.IsSquare(shape))
            {
                double v = vertical ? rng.Double(34, 76) : rng.Double(40, 96);
                items.Add(new Item(v, v, shape));
            }
            else if (shape == PieceShape.Pill)
            {
                if (vertical)
                {
                    double w = rng.Double(28, 42);
                    items.Add(new Item(w, rng.Double(80, 150), shape));
                }
                else
                {
                    double h = rng.Double(70, 120);
                    items.Add(new Item(h, rng.Double(30, 48), shape));
                }
            }
            else if (vertical)
            {
                double w = rng.Double(30, 72);
                items.Add(new Item(w, rng.Double(50, 180), shape));
            }
            else
            {
                double w = rng.Double(36, 110);
                items.Add(new Item(w, rng.Double(40, 150), shape));
            }
        }

        double extent = vertical ? Board.Height : Board.Width;
        // The vertical span leaves at least 36 either side once centred by start below.
        double span = vertical ? rng.Double(320, extent - 72) : rng.Double(560, 648);
        double along = items.Sum(i => i.Along);
        // Parts too long for a 24 gap are scaled so the gap comes out exactly 24. With span 560
        // and four parts the lengths must sum to 488, so k = 488 / along.
        if ((span - along) / (count - 1) < 24)
        {
            double k = (span - 24 * (count - 1)) / along;
            // Square shapes scale both ways so they stay square; others keep their Across.
            items = items.Select(i => new Item(i.Along * k, Shapes.IsSquare(i.Shape) ? i.Across * k : i.Across, i.Shape)).ToList();
        }
        double gap = (span - items.Sum(i => i.Along)) / (count - 1);
        double start = (extent - span) / 2;

        // Ideal gaps between pieces are all equal — that's what "evenly spaced"
        // means — starting from wherever the group happens to be placed. The
        // puzzle moves the interior pieces; the outer two stay put, so every
        // attempt starts from a genuine nudge away rather than pick-up-and-drop.
        var ideal = new List<double>();
        double e = start;
        foreach (var it in items) { ideal.Add(e); e += it.Along + gap; }

        var scramble = new List<double>(ideal);
        for (int i = 1; i < count - 1; i++)
        {
            double sgn = rng.Sign();
            // Each interior nudge is under 0.45 of the gap, so two neighbours pushed toward each
            // other still leave a tenth of it. Gap 24 gives at most 10.8. Nothing starts crossed.
            scramble[i] += sgn * rng.Double(6, Math.Min(26, gap * 0.45));
        }

        Items = items;
        Vertical = vertical;
        Cross = vertical ? Board.Width / 2 + rng.Double(-170, 170) : Board.Height / 2 + rng.Double(-30, 30);
        Ideal = ideal;
        Start = scramble;
    }
}
