namespace Eye.Core;


/// <summary>
/// What a single round measured: its kind, points and raw error, and with
/// timed rounds how long against what allowance.
/// </summary>
public sealed record RoundResult(
    ChallengeKind Kind, int Points, double Error,
    double? Detail = null, double? Seconds = null, double? TimeLimit = null)
{
    // Seconds and tenths, with minutes in front once past one.
    public static string Clock(double seconds)
    {
        int t = Num.RoundInt(seconds * 10);
        return t < 600 ? $"{t / 10}.{t % 10}" : $"{t / 600}:{t / 10 % 60:00}.{t % 10}";
    }
}
