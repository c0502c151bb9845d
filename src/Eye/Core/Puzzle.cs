/*
 * A kind and a seed string become a puzzle: the string is hashed into a SeededGenerator, which the
 * kind's constructor draws from, so repeating the pair repeats every random draw.
 */
namespace Eye.Core;

/// A dealt challenge; the kind and the seed decide everything about it.
public abstract class Puzzle
{
    /// <summary>
    /// Must be assigned before Make is asked for Kern; it is only checked for null at that point.
    /// </summary>
    public static IKernFonts Fonts;

    public abstract ChallengeKind Kind { get; }

    public static Puzzle Make(ChallengeKind kind, string seed)
    {
        var rng = new SeededGenerator(seed);
        return kind switch
        {
            ChallengeKind.Centre => new CentrePuzzle(rng),
            ChallengeKind.Bisect => new BisectPuzzle(rng),
            ChallengeKind.Spacing => new SpacingPuzzle(rng),
            ChallengeKind.Kern => new KernPuzzle(rng, Fonts ?? throw new InvalidOperationException("no fonts to set Kern with")),
            ChallengeKind.Colour => new ColourPuzzle(rng),
            ChallengeKind.Spot => new SpotPuzzle(rng),
            ChallengeKind.Bezier => BezierPuzzle.Make(rng),
            _ => throw new InvalidOperationException("Right Angle was retired in 1.1 and is never dealt"),
        };
    }
}
