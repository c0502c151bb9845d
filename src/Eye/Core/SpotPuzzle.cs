namespace Eye.Core;

using System;
using System.Collections.Generic;

/// <summary>
/// Odd One Out — an HSB grid of similar tiles, one shifted by a ΔE of
/// 22·0.85^level (floor 1.2). The target ΔE is threaded through the shifted
/// axis by bisection with hue fixed.
/// </summary>
public sealed class SpotPuzzle : Puzzle
{
    public override ChallengeKind Kind => ChallengeKind.Spot;
    public const double Duration = 30;
    public const double Penalty = 3;
    public const int Lives = 3;

    // Solid tiles, no handles: which tile is different and how.
    public static readonly PieceShape[] TileShapes =
    [
        PieceShape.Rounded, PieceShape.Circle, PieceShape.Hexagon, PieceShape.Diamond,
        PieceShape.Rectangle, PieceShape.Star, PieceShape.Pentagon, PieceShape.Octagon,
        PieceShape.Triangle, PieceShape.Plus,
    ];

    public static double TargetDeltaE(int level) => Math.Max(1.2, 22.0 * Math.Pow(0.85, level));

    public readonly List<Level> Levels = new();

    public SpotPuzzle(SeededGenerator rng)
    {
        for (int level = 0; level < 40; ++level)
        {
            int columns = Math.Min(8, 3 + level / 3);
            var baseColour = new HSB(rng.Double(0, 1), rng.Double(0.35, 0.85), rng.Double(0.5, 0.9));
            var odd = Shifted(baseColour, TargetDeltaE(level), rng);
            int oddIndex = rng.Int(0, columns * columns - 1);
            var shape = rng.Pick(TileShapes);
            Levels.Add(new Level(columns, baseColour, odd, oddIndex, ColourMath.DeltaE(baseColour, odd), shape));
        }
    }

    // One axis, saturation or brightness, picked by the seed, looking up if
    // there is room and down if not. The target ΔE is threaded through it by
    // bisection. Hue stays wherever the seed put it.
    public static HSB Shifted(HSB b, double target, SeededGenerator rng)
    {
        bool useBrightness = rng.Bool();
        double value = useBrightness ? b.B : b.S;
        bool up = value < 0.5 || (value < 0.85 && rng.Bool());

        HSB With(double d)
        {
            double v = value + (up ? d : -d);
            return useBrightness ? b with { B = v } : b with { S = v };
        }

        double lo = 0, hi = up ? 1 - value : value - 0.05;   // ΔE grows with the shift
        for (int i = 0; i < 40; ++i)
        {
            double mid = (lo + hi) / 2;
            if (ColourMath.DeltaE(b, With(mid)) < target) lo = mid; else hi = mid;
        }
        return With(hi);   // within bounds by construction: hi <= distance to the edge
    }

    public sealed record Level(int Columns, HSB Base, HSB Odd, int OddIndex, double DeltaE, PieceShape Shape);
}
