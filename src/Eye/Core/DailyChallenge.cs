namespace Eye.Core;

/// The daily puzzle: the same kind and day give the same seed, so everyone gets the
/// same puzzle.
public static class Daily
{
    /// <summary>
    /// Every daily puzzle depends on this exact seed string, so changing its format deals everyone
    /// different puzzles for the same day.
    /// </summary>
    public static string Seed(ChallengeKind kind, string day) => "eye/daily/" + day + "/" + kind.Raw();

    /// The puzzle of the given kind for the given day.
    public static Puzzle Puzzle(ChallengeKind kind, string day) => Eye.Core.Puzzle.Make(kind, Seed(kind, day));
}
