/*
 * Stores one day's challenge rounds and derives from them whether the day is complete, which daily
 * kinds are still unplayed, the summed time and the rounded mean score. PracticeStats keeps
 * running practice totals.
 */
namespace Eye.Core;

public sealed record DailyResult(string Day, List<RoundResult> Rounds, int Planned = 7)
{
    public bool IsComplete => Rounds.Count >= Planned;

    public List<ChallengeKind> Remaining =>
        IsComplete
            ? new()
            : Kinds.Daily.Where(k => !Rounds.Select(r => r.Kind).ToHashSet().Contains(k)).ToList();

    public double? TotalSeconds
    {
        get
        {
            // Spot rounds are left out of the time; a single untimed round, or no timed rounds at
            // all, makes the total null.
            var pieces = Rounds.Where(r => r.Kind != ChallengeKind.Spot).ToList();
            return pieces.Count == 0 || pieces.Any(r => r.Seconds is null)
                ? null : pieces.Sum(r => r.Seconds!.Value);
        }
    }

    /// <summary>
    /// For example, 80, 90 and 95 points give 265/3, about 88.3, before Num.RoundInt.
    /// </summary>
    public int Total => Rounds.Count == 0 ? 0 : Num.RoundInt((double)Rounds.Sum(r => r.Points) / Rounds.Count);
}

public sealed record PracticeStats(int Played = 0, int Best = 0, int TotalPoints = 0)
{
    public int? Average => Played == 0 ? null : Num.RoundInt((double)TotalPoints / Played);
}
