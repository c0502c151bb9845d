namespace Eye.Core;

using System;
using System.Linq;

/// <summary>
/// How long each round gets. Centring and bisecting have a fixed time;
/// rounds with more to place get more time.
/// </summary>
public static class TimeAllowance
{
    /// <summary>
    /// A six-letter kern word has four movable letters and gets 6 + 5 × 4 = 26 seconds; Bezier time
    /// is capped at 70 when drawing and 60 otherwise.
    /// </summary>
    public static double Seconds(Puzzle p, bool drawing = false) => p switch
    {
        CentrePuzzle => 15,
        BisectPuzzle => 12,
        SpacingPuzzle s => 6 + 7.0 * s.Movable.Count(),
        KernPuzzle k => 6 + 5.0 * k.Movable.Count(),
        ColourPuzzle => SpotPuzzle.Duration,
        SpotPuzzle => SpotPuzzle.Duration,
        // more anchors are more answer, so the time grows with them
        BezierPuzzle b => drawing ? Math.Min(70, 15 + 8.0 * b.Anchors.Count) : Math.Min(60, 10 + 4.0 * b.Target.Count),
        _ => SpotPuzzle.Duration,
    };
}
