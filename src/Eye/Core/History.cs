/*
 * History keeps daily results keyed by day string and practice totals keyed by raw kind name.
 * Record takes at most one round per kind per day until the day is complete, and Streak counts
 * complete days backwards. ToJson and FromJson convert it to and from JSON. HistoryStore reads
 * that JSON from a file, moves an unparseable file aside, and saves through a temporary file.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Eye.Core;

public sealed class History
{
    public Dictionary<string, DailyResult> Days { get; } = new();
    public Dictionary<string, PracticeStats> Practice { get; } = new();

    /// <summary>
    /// A day with no entry yet still has every daily kind remaining.
    /// </summary>
    public List<ChallengeKind> Remaining(string day) =>
        Days.TryGetValue(day, out var d) ? d.Remaining : Kinds.Daily.ToList();

    public void Record(RoundResult round, string day)
    {
        var d = Days.TryGetValue(day, out var existing) ? existing
            : new DailyResult(day, new List<RoundResult>(), Planned: 7);
        // Rounds after completion and repeats of an already played kind are silently dropped, so
        // the first result for a kind stands.
        if (d.IsComplete || d.Rounds.Any(r => r.Kind == round.Kind)) { return; }
        d.Rounds.Add(round);
        // This store matters for a newly created day; an existing day's list was already changed
        // in place.
        Days[day] = d;
    }

    public void RecordPractice(RoundResult round)
    {
        var p = Practice.TryGetValue(Kinds.Raw(round.Kind), out var x) ? x : new PracticeStats();
        // For example, 2 played, best 70 and total 130, plus a 90-point round, become 3, 90 and
        // 220.
        Practice[Kinds.Raw(round.Kind)] = new PracticeStats(
            p.Played + 1, Math.Max(p.Best, round.Points), p.TotalPoints + round.Points);
    }

    public PracticeStats PracticeStatsFor(ChallengeKind k) =>
        Practice.TryGetValue(Kinds.Raw(k), out var p) ? p : new PracticeStats();

    public int Streak(string today)
    {
        // An unfinished today does not break the streak. If today is incomplete but the two
        // previous days are complete, the count starts yesterday and returns 2.
        var cursor = Days.TryGetValue(today, out var t) && t.IsComplete ? today : DayKey.Previous(today);
        var n = 0;
        while (Days.TryGetValue(cursor, out var d) && d.IsComplete)
        {
            n++;
            cursor = DayKey.Previous(cursor);
        }
        return n;
    }

    public List<DailyResult> CompleteDays => Days.Values.Where(d => d.IsComplete).ToList();
    public int? AverageTotal => CompleteDays.Count == 0 ? null
        : Num.RoundInt((double)CompleteDays.Sum(d => d.Total) / CompleteDays.Count);
    public int? BestTotal => CompleteDays.Count == 0 ? null : CompleteDays.Max(d => d.Total);

    public string ToJson()
    {
        var outer = new JsonObject();
        // The ordinal key order keeps the output the same whatever order entries were inserted in.
        foreach (var (key, d) in Days.OrderBy(k => k.Key, StringComparer.Ordinal))
        {
            var rounds = new JsonArray();
            foreach (var r in d.Rounds)
            {
                var o = new JsonObject
                {
                    ["kind"] = Kinds.Raw(r.Kind), ["points"] = r.Points, ["error"] = r.Error,
                };
                // Optional values are written only when present; FromJson reads absent ones back
                // as null.
                if (r.Detail is { } dt) { o["detail"] = dt; }
                if (r.Seconds is { } s) { o["seconds"] = s; }
                if (r.TimeLimit is { } t) { o["timeLimit"] = t; }
                rounds.Add(o);
            }
            outer[key] = new JsonObject { ["day"] = d.Day, ["planned"] = d.Planned, ["rounds"] = rounds };
        }
        var practice = new JsonObject();
        foreach (var (key, p) in Practice.OrderBy(k => k.Key, StringComparer.Ordinal))
        {
            practice[key] = new JsonObject { ["played"] = p.Played, ["best"] = p.Best, ["totalPoints"] = p.TotalPoints };
        }
        return new JsonObject { ["days"] = outer, ["practice"] = practice }
            .ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    public static History FromJson(string json)
    {
        var history = new History();
        var root = JsonNode.Parse(json)!.AsObject();
        if (root["days"] is JsonObject days)
        {
            foreach (var (key, node) in days)
            {
                if (node is not JsonObject o) { continue; }
                var rounds = new List<RoundResult>();
                if (o["rounds"] is JsonArray arr)
                {
                    foreach (var r in arr.OfType<JsonObject>())
                    {
                        // Rounds whose kind is not recognised are skipped; missing points and
                        // error default to 0.
                        if (Kinds.FromRaw((string?)r["kind"]) is not { } k) { continue; }
                        rounds.Add(new RoundResult(k, (int?)r["points"] ?? 0, (double?)r["error"] ?? 0,
                            (double?)r["detail"], (double?)r["seconds"], (double?)r["timeLimit"]));
                    }
                }
                // A missing day falls back to the dictionary key and a missing planned count to 7.
                history.Days[key] = new DailyResult((string?)o["day"] ?? key, rounds, (int?)o["planned"] ?? 7);
            }
        }
        if (root["practice"] is JsonObject practice)
        {
            foreach (var (key, node) in practice)
            {
                if (node is not JsonObject o) { continue; }
                history.Practice[key] = new PracticeStats(
                    (int?)o["played"] ?? 0, (int?)o["best"] ?? 0, (int?)o["totalPoints"] ?? 0);
            }
        }
        return history;
    }
}

public sealed class HistoryStore(string path)
{
    public History Load()
    {
        if (!File.Exists(path)) { return new History(); }
        try
        {
            return History.FromJson(File.ReadAllText(path));
        }
        catch
        {
            // The unreadable file is renamed with a timestamp so the next Save does not overwrite
            // it. If the rename fails, loading still returns empty history.
            try
            {
                File.Move(path, Path.Combine(Path.GetDirectoryName(path)!,
                    $"history-unreadable-{DateTimeOffset.Now.ToUnixTimeSeconds()}.json"));
            }
            catch { /* keep going with empty progress */ }
            return new History();
        }
    }

    public void Save(History h)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var tmp = path + ".tmp";
        // The full text goes to the temporary file first, then replaces the target, so an
        // interrupted write leaves the previous history in place.
        File.WriteAllText(tmp, h.ToJson());
        File.Move(tmp, path, overwrite: true);
    }
}
