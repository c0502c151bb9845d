using static System.Math;

namespace Eye.Core;

/// Per-kind names and grading constants.
public static class Kinds
{
    public static string Raw(this ChallengeKind k) => k.ToString().ToLowerInvariant();

    /// <summary>
    /// Cast to nullable so an unknown name gives null rather than the enum's default kind.
    /// </summary>
    public static ChallengeKind? FromRaw(string raw) =>
        Enum.GetValues<ChallengeKind>().Cast<ChallengeKind?>().FirstOrDefault(k => k!.Value.Raw() == raw);

    /// What error scores 50.
    public static double HalfPoints(this ChallengeKind k) => k switch
    {
        ChallengeKind.Centre => 6,
        ChallengeKind.Bisect => 5,
        ChallengeKind.Spacing => 5,
        ChallengeKind.Kern => 3,
        ChallengeKind.Colour => 6,
        ChallengeKind.Bezier => 5,
        ChallengeKind.Angle => 2.5,
        _ => 1,  // Spot is scored by Score.SpotPoints
    };

    /// Errors at or under this score 100.
    public static double PerfectWithin(this ChallengeKind k) => k switch
    {
        ChallengeKind.Bezier => 0.75,
        ChallengeKind.Angle => 0.15,
        ChallengeKind.Kern => 0.35,
        _ => 0.5,
    };

    /// The kinds dealt each day; retired ones are never dealt.
    public static readonly ChallengeKind[] Daily =
    [
        ChallengeKind.Centre, ChallengeKind.Bisect, ChallengeKind.Spacing, ChallengeKind.Kern,
        ChallengeKind.Colour, ChallengeKind.Spot, ChallengeKind.Bezier,
    ];
}

/// Number formatting shared by everything that prints a number.
public static class Num
{
    /// <summary>
    /// Midpoints go away from zero: 82.5 gives 83, not banker's 82.
    /// </summary>
    public static int RoundInt(double v) => (int)Round(v, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Invariant culture keeps "." as the decimal mark whatever the chosen language.
    /// </summary>
    public static string F1(double v) => v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
}

/// Turns an error into points, and points into a verdict and a tile.
public static class Score
{
    /// A bell: 100 within PerfectWithin, 50 at HalfPoints, at most 99 otherwise;
    /// a non-finite error scores 0.
    public static int Points(double error, ChallengeKind kind)
    {
        if (!double.IsFinite(error))
        {
            return 0;
        }
        if (error <= kind.PerfectWithin())
        {
            return 100;
        }
        // Error equal to HalfPoints gives exactly 50. For Spacing an error of 10 gives 100/(1+4) =
        // 20.
        var raw = 100 / (1 + Pow(error / kind.HalfPoints(), 2));
        // Capped at 99 so that rounding, such as 99.6, never awards 100 outside PerfectWithin.
        return Min(99, Max(0, Num.RoundInt(raw)));
    }

    /// Halfway to 100 with every six marks found; 100 only when all 30 are found.
    public static int SpotPoints(int found) =>
        found >= 30 ? 100 : Min(99, Num.RoundInt((1 - Pow(0.5, found / 6.0)) * 100));

    /// The number picks a key; the wording is looked up from it.
    public static string VerdictKey(int points) => points switch
    {
        >= 97 => "verdict.pixelPerfect",
        >= 90 => "verdict.sharpEye",
        >= 80 => "verdict.goodEye",
        >= 65 => "verdict.notBad",
        >= 45 => "verdict.gettingThere",
        _ => "verdict.keepLooking",
    };

    /// <summary>
    /// Tile bands are coarser than the verdict bands and don't share their edges.
    /// </summary>
    public static string Tile(int points) => points switch
    {
        >= 90 => "🟩",
        >= 75 => "🟨",
        >= 50 => "🟧",
        _ => "🟥",
    };
}
