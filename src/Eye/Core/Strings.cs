/*
 * Localizes interface text from a JSON table embedded in the assembly, keyed first by string id
 * and then by a variant such as "ar.windows" or "en". It also composes round, time, date and share
 * summaries from that text. The table loads once, when the class is first used. Raw picks a
 * variant, T fills named placeholders, and the higher methods build on both. Setting Language at
 * runtime changes later lookups and date formats without reloading the table.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace Eye.Core;

public static class Strings
{
    public const string Platform = "windows";

    /// <summary>
    /// Starts in Arabic only when the UI culture's language is Arabic, and in English for every
    /// other culture.
    /// </summary>
    public static string Language { get; set; } =
        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar" ? "ar" : "en";
    public static bool Rtl => Language == "ar";

    /// <summary>
    /// An empty table makes every lookup return its own key.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> _table = Load();

    private static Dictionary<string, Dictionary<string, string>> Load()
    {
        var asm = Assembly.GetExecutingAssembly();
        // Takes the first resource whose name ends in Strings.json; if none exists, the table
        // stays empty.
        var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("Strings.json", StringComparison.Ordinal));
        using var stream = name is null ? null : asm.GetManifestResourceStream(name);
        return stream is null
            ? new Dictionary<string, Dictionary<string, string>>()
            : JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(stream) ?? new();
    }

    /// <summary>
    /// Each "{name}" is replaced by plain text substitution, in argument order, with values
    /// formatted in the invariant culture. Placeholders with no matching value stay as written.
    /// </summary>
    public static string T(string key, params (string, object)[] values)
    {
        var s = Raw(key);
        foreach (var (name, v) in values)
        {
            s = s.Replace("{" + name + "}", Convert.ToString(v, CultureInfo.InvariantCulture));
        }
        return s;
    }

    public static string Raw(string key)
    {
        if (!_table.TryGetValue(key, out var entry)) { return key; }
        // Fallback order is language plus platform, then language, then English plus platform,
        // then English. For example, with Language "ar" and only "en" present, the English text is
        // returned.
        foreach (var c in new[] { $"{Language}.{Platform}", Language, $"en.{Platform}", "en" })
        {
            if (entry.TryGetValue(c, out var v)) { return v; }
        }
        // A key that has none of these variants also yields the key itself.
        return key;
    }

    public static bool Has(string key, string variant) =>
        _table.TryGetValue(key, out var e) && e.ContainsKey(variant);

    public static string KindTitle(ChallengeKind k) => Raw($"kind.{Kinds.Raw(k)}.title");
    /// <summary>
    /// Uses the "&lt;language&gt;.short" variant when present; otherwise it uses the full title
    /// with the normal fallback.
    /// </summary>
    public static string KindShort(ChallengeKind k) =>
        Has($"kind.{Kinds.Raw(k)}.title", $"{Language}.short") ? _table[$"kind.{Kinds.Raw(k)}.title"][$"{Language}.short"] : KindTitle(k);
    public static string Verdict(int points) => Raw(Score.VerdictKey(points));

    public static string Describe(ChallengeKind kind, double error)
    {
        var n = Num.F1(error);
        if (kind == ChallengeKind.Colour)
        {
            // Bands by error, for example 3.2 is at least 2.5 but under 5, so it maps to "close".
            var band = error < 1 ? "same" : error < 2.5 ? "trained" : error < 5 ? "close" : error < 10 ? "noticeable" : "different";
            return T("describe.colour", ("n", n), ("words", Raw($"colourWords.{band}")));
        }
        return T($"describe.{Kinds.Raw(kind)}", ("n", n));
    }

    public static string Summary(RoundResult r)
    {
        if (r.Kind == ChallengeKind.Spot && r.Detail is { } found)
        {
            // For spot rounds Detail holds the found count; zero gives the "none" message.
            return found == 0 ? Raw("spot.none") : T("spot.found", ("n", (int)found), ("e", Num.F1(r.Error)));
        }
        if (r.Kind == ChallengeKind.Bezier && r.Detail is { } anchors)
        {
            // An error of 999 or more marks a drawing that was not taken as a curve.
            return r.Error >= 999
                ? T("bezier.notCurve", ("n", (int)anchors))
                : T("bezier.drawn", ("n", (int)anchors), ("describe", Describe(r.Kind, r.Error)));
        }
        return Describe(r.Kind, r.Error);
    }

    public static string? TimeSummary(RoundResult r)
    {
        if (r.Seconds is not { } s) { return null; }
        if (r.TimeLimit is not { } limit) { return T("time.seconds", ("n", RoundResult.Clock(s))); }
        // Anything within 0.05 s of the limit counts as time up, so 29.96 of a 30 s limit reads as
        // up.
        return s >= limit - 0.05 ? Raw("time.up") : T("time.of", ("used", RoundResult.Clock(s)), ("limit", Num.RoundInt(limit)));
    }

    public static string ShapeName(string en) => Raw($"shape.{en.Replace(' ', '_')}");

    /// <summary>
    /// Arabic dates use ar-AE with the calendar forced to Gregorian; a new culture is built on each
    /// access.
    /// </summary>
    private static CultureInfo DateCulture => Language == "ar"
        ? new CultureInfo("ar-AE") { DateTimeFormat = { Calendar = new GregorianCalendar() } }
        : new CultureInfo("en-GB");

    /// <summary>
    /// A key that DayKey.Date cannot turn into a date is returned unchanged.
    /// </summary>
    public static string LongDate(string key) => DayKey.Date(key) is { } d ? Latin(d.ToString("dddd d MMMM", DateCulture)) : key;
    public static string ShortDate(string key) => DayKey.Date(key) is { } d
        ? Latin(d.ToString(Language == "ar" ? "d MMMM yyyy" : "d MMM yyyy", DateCulture)) : key;

    /// <summary>
    /// Converts Arabic-Indic (U+0660–0669) and Extended Arabic-Indic (U+06F0–06F9) digits to ASCII,
    /// so U+0663 becomes '3'.
    /// </summary>
    private static string Latin(string s) => new string(s.Select(c =>
        c >= '\u0660' && c <= '\u0669' ? (char)('0' + (c - '\u0660')) :
        c >= '\u06F0' && c <= '\u06F9' ? (char)('0' + (c - '\u06F0')) : c).ToArray());

    public static string ShareText(DailyResult d)
    {
        var tiles = string.Concat(d.Rounds.Select(r => Score.Tile(r.Points)));
        var detail = string.Join(" · ", d.Rounds.Select(r => $"{KindTitle(r.Kind)} {r.Points}"));
        var time = d.TotalSeconds is { } s ? $" · ⏱ {T("time.seconds", ("n", RoundResult.Clock(s)))}" : "";
        // Lines are the dated header, the total out of 100 with its verdict and optional time, the
        // tiles, the per-round details, and the footer.
        return $"{T("share.header", ("date", ShortDate(d.Day)))}\n{d.Total}/100 · {Verdict(d.Total)}{time}\n{tiles}\n{detail}\n{Raw("share.footer")}";
    }
}

public static class Board
{
    public const double Width = 720, Height = 440, Margin = 36;
}
