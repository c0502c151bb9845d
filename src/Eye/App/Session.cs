using Eye.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Eye.App;

/// <summary>The UI's saved choices — read once at launch, written back when changed.</summary>
public sealed class Settings
{
    private readonly string _path;
    public bool TimerOn;
    public bool SoundOn = true;
    public bool BezierDraw;
    /// <summary>UI language as a BCP-47 code, or <c>null</c> meaning "system".</summary>
    public string? Language;
    /// <summary>Starts seen, by challenge word. The intro page shows until it has been dismissed once.</summary>
    public Dictionary<string, int> IntroSeen = new();

    public Settings(string path)
    {
        _path = path;
        // A value of the wrong type throws here. Fields read before it keep their values and the
        // rest stay at their defaults.
        try
        {
            // No file yet: every field keeps its default.
            if (!File.Exists(path)) return;
            JsonObject? o = JsonNode.Parse(File.ReadAllText(path))?.AsObject();
            TimerOn = (bool?)o?["timer"] ?? false;
            SoundOn = (bool?)o?["sound"] ?? true;
            BezierDraw = (bool?)o?["bezierDraw"] ?? false;
            // Only a language the UI has is kept.
            Language = (string?)o?["language"] is "ar" or "en" ? (string?)o!["language"] : null;
            // An entry with a null value reads as 0.
            if (o?["introSeen"] is JsonObject seen)
                foreach (KeyValuePair<string, JsonNode?> kv in seen)
                    IntroSeen[kv.Key] = (int?)kv.Value ?? 0;
        }
        catch { }
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var seen = new JsonObject();
            foreach ((string k, int v) in IntroSeen) seen[k] = v;
            // A null language is written as JSON null and reads back as "system".
            var o = new JsonObject { ["timer"] = TimerOn, ["sound"] = SoundOn, ["bezierDraw"] = BezierDraw, ["introSeen"] = seen, ["language"] = Language };
            File.WriteAllText(_path, o.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }
}

/// <summary>A run of puzzles — one day's daily rounds, or open-ended practice — with the
/// clock and the round state. Pure state; the window draws from it.</summary>
public sealed class Session
{
    public enum ModeKind { Daily, Practice, Demo }

    public readonly ModeKind Mode;
    public readonly ChallengeKind? PracticeKind;
    private readonly List<ChallengeKind> _kinds;
    private readonly string? _day;
    public readonly int AlreadyPlayed;
    private readonly Func<ChallengeKind, bool> _wantsIntro;
    private readonly Settings _settings;

    public int Index;
    public Puzzle Puzzle;
    public RoundResult? Result;
    private bool _showIntro;
    /// <summary>Seconds already played this round — time is counted only when the clock is
    /// moving, so reading the intro costs nothing.</summary>
    private double _timedSoFar;
    /// <summary>When the clock last started to move again; <c>null</c> = stopped.</summary>
    public double? ClockRunningSince;
    public double RevealedAt;
    /// <summary>Every graded practice round, for the session summary.</summary>
    public readonly List<RoundResult> PracticeResults = new();

    public double T = 0.5;
    public List<double> Edges = new();
    public List<double> Offsets = new();
    public List<P> Handles = new();
    public P Point;
    public HSB Colour;
    public List<PenAnchor> Pen = new();

    /// <summary>The pen's undo stack: the path and whether it was closed, as saved before each
    /// change.</summary>
    private readonly List<(List<PenAnchor> Pen, bool Closed)> _penHistory = new();

    /// <summary>There is something to take back.</summary>
    public bool CanUndoPen => _penHistory.Count > 0;

    /// <summary>Whether the Bézier round is drawn with the pen. Taken from the settings when the
    /// session opens and changed by <see cref="SetDrawing"/>.</summary>
    public bool BezierDrawing;
    /// <summary>Whether the pen's path closes — its last anchor comes round to its first.</summary>
    public bool PenClosed;
    public HashSet<int> Picked = new();
    public bool SpaceHeld;
    public int? Selected;

    // Spot the Odd
    public int SpotLevel;
    public int SpotFound;
    public int SpotMisses;
    public double? SpotStartedAt;
    public double SpotPenalty;
    public bool SpotTimed = true;
    public double SpotLastChange;
    /// <summary>
    /// The tile of the latest wrong tap; a correct tap clears it.
    /// </summary>
    public int? SpotLastMiss;

    /// <summary>Called when the round runs out — its time, or the misses of an untimed Spot round.</summary>
    public Action? OnTimeUp;
    public Action<bool>? OnSpot;

    private Session(ModeKind mode, ChallengeKind? practiceKind, List<ChallengeKind> kinds, string? day, int alreadyPlayed, Func<ChallengeKind, bool> wantsIntro, Settings settings, Puzzle first)
    {
        Mode = mode; PracticeKind = practiceKind; _kinds = kinds; _day = day; AlreadyPlayed = alreadyPlayed;
        _wantsIntro = wantsIntro; _settings = settings; Puzzle = first;
        // A demo never starts with the pen, whatever the setting.
        BezierDrawing = mode != ModeKind.Demo && settings.BezierDraw;
        Load();
    }

    /// <summary>
    /// kinds must hold at least one kind; the first round comes from it.
    /// </summary>
    public static Session Daily(string day, List<ChallengeKind> kinds, int played, Func<ChallengeKind, bool> wantsIntro, Settings s) => new(ModeKind.Daily, null, kinds, day, played, wantsIntro, s, Eye.Core.Daily.Puzzle(kinds[0], day));

    public static Session Practice(ChallengeKind? kind, Func<ChallengeKind, bool> wantsIntro, Settings s)
    {
        ChallengeKind first = kind ?? Kinds.Daily[Random.Shared.Next(Kinds.Daily.Length)];
        return new(ModeKind.Practice, kind, kind is { } one ? new() { one } : Kinds.Daily.ToList(), null, 0, wantsIntro, s, Puzzle.Make(first, Guid.NewGuid().ToString()));
    }

    /// <summary>
    /// A fixed seed per kind, where practice uses a fresh Guid for each puzzle.
    /// </summary>
    public static Session Demo(ChallengeKind kind, Settings s) => new(ModeKind.Demo, kind, new() { kind }, null, 0, _ => false, s, Puzzle.Make(kind, "eye/demo/" + Kinds.Raw(kind)));

    public string? Day => _day;
    public bool IsRevealed => Result is not null;
    public bool IsDemo => Mode == ModeKind.Demo;
    /// <summary>
    /// Counts rounds played earlier today. With 2 played and 3 kinds left there are 5 rounds, and
    /// the first is shown as round 3.
    /// </summary>
    public int RoundCount => AlreadyPlayed + _kinds.Count;
    public int RoundNumber => AlreadyPlayed + Index + 1;
    public bool IsLastDailyRound => Mode == ModeKind.Daily && Index == _kinds.Count - 1;
    public bool IsMixed => Mode == ModeKind.Practice && PracticeKind is null;

    /// <summary>Showing the first-start page — the clock is off until it is dismissed.</summary>
    public bool ShowIntro
    {
        get => _showIntro;
        set { _showIntro = value; if (value) PauseClock(); else ResumeClock(); }
    }

    private void Load()
    {
        Result = null; Selected = null; Picked = new();
        switch (Puzzle)
        {
            case CentrePuzzle p: Point = p.Start; break;
            case BisectPuzzle p: T = p.StartT; break;
            // Index 0 is never selected here; SelectNext also starts at 1.
            case SpacingPuzzle p: Edges = p.Start.ToList(); Selected = 1; Picked = new() { 1 }; break;
            case KernPuzzle p: Offsets = p.Start.ToList(); Selected = 1; Picked = new() { 1 }; break;
            case ColourPuzzle p: Colour = p.Start; break;
            case BezierPuzzle p: Handles = p.Start.ToList(); Pen = new(); PenClosed = false; _penHistory.Clear(); Selected = 0; break;
        }
        SpotLevel = 0; SpotFound = 0; SpotStartedAt = null; SpotPenalty = 0; SpotMisses = 0; SpotLastMiss = null;
        // Copied at each load, so switching the timer mid-round changes only the next round.
        SpotTimed = _settings.TimerOn;
        // The clock is zeroed and stopped before ShowIntro is set. False then starts it from now;
        // true leaves it stopped until the intro is dismissed.
        _timedSoFar = 0; ClockRunningSince = null;
        ShowIntro = _wantsIntro(Puzzle.Kind);
    }

    /// <summary>
    /// Banked time plus the current run: 12 s banked, running since 100 and read at 105, gives 17.
    /// </summary>
    public double Elapsed(double at) => _timedSoFar + (ClockRunningSince is { } s ? at - s : 0);
    /// <summary>
    /// No limit with the timer off, in a demo, or for Spot, which keeps its own clock.
    /// </summary>
    public double? TimeLimit => _settings.TimerOn && !IsDemo && Puzzle.Kind != ChallengeKind.Spot ? TimeAllowance.Seconds(Puzzle, BezierDrawing) : null;

    /// <summary>Called from the window's clock loop; submits the round once its time allowance
    /// is used up.</summary>
    public void CountdownTick(double at)
    {
        if (TimeLimit is not { } limit || Result is not null || ShowIntro || Elapsed(at) < limit) return;
        // A set OnTimeUp takes over the submit entirely.
        if (OnTimeUp is { } up) up(); else Submit();
    }

    private void PauseClock()
    {
        if (ClockRunningSince is not { } since) return;
        _timedSoFar += Clock.Now - since;
        ClockRunningSince = null;
    }

    private void ResumeClock()
    {
        // Never restarts a graded round, and never resets the start of a clock already moving.
        if (Result is null && ClockRunningSince is null) ClockRunningSince = Clock.Now;
    }

    public void Restart() => Load();

    /// <summary>Grades the round and, in practice, records it for the session summary;
    /// <c>null</c> when the round was already graded.</summary>
    public RoundResult? Submit()
    {
        if (Result is not null) return null;
        // Banks the running time first, so _timedSoFar holds the whole round.
        PauseClock();
        double? limit = TimeLimit;
        // Capped at the limit because a tick may land just after the time runs out: a limit of 30
        // with 30.4 banked records 30. Null when untimed.
        double? spent = limit is { } l ? Math.Min(_timedSoFar, l) : null;
        RoundResult result = Puzzle switch
        {
            SpotPuzzle sp => new(ChallengeKind.Spot, Score.SpotPoints(SpotFound), (SpotFound > 0 ? sp.Levels[SpotFound - 1] : sp.Levels[0]).DeltaE, SpotFound, null, null),
            BezierPuzzle bp when BezierDrawing => new(ChallengeKind.Bezier, Score.Points(bp.Error(Pen, PenClosed), ChallengeKind.Bezier), bp.Error(Pen, PenClosed), Pen.Count, spent, limit),
            _ => PlainResult(spent, limit),
        };
        Result = result;
        RevealedAt = Clock.Now;
        // Only practice rounds are kept for the summary.
        if (Mode == ModeKind.Practice) PracticeResults.Add(result);
        return result;
    }

    private RoundResult PlainResult(double? spent, double? limit)
    {
        double error = Puzzle switch
        {
            CentrePuzzle p => p.Error(Point),
            BisectPuzzle p => p.Error(T),
            SpacingPuzzle p => p.Error(Edges),
            KernPuzzle p => p.Error(Offsets),
            ColourPuzzle p => p.Error(Colour),
            BezierPuzzle p => p.Error(Handles, 40),
            _ => 0,
        };
        return new(Puzzle.Kind, Score.Points(error, Puzzle.Kind), error, null, spent, limit);
    }

    /// <summary>Moves to the next puzzle; <c>false</c> when the run is over.</summary>
    public bool Advance()
    {
        switch (Mode)
        {
            case ModeKind.Daily:
                if (_day is null || Index + 1 >= _kinds.Count) return false;
                Index++;
                Puzzle = Eye.Core.Daily.Puzzle(_kinds[Index], _day);
                break;
            case ModeKind.Practice:
                Index++;
                // Mixed practice never deals the same kind twice in a row.
                List<ChallengeKind> pool = _kinds.Where(k => k != Puzzle.Kind).ToList();
                ChallengeKind kind = PracticeKind ?? pool[Random.Shared.Next(pool.Count)];
                Puzzle = Puzzle.Make(kind, Guid.NewGuid().ToString());
                break;
            default:
                return false;
        }
        Load();
        return true;
    }

    /// <summary>Turns the pen on or off, starting the path afresh; ignored once the round is
    /// graded. Outside a demo the choice is saved.</summary>
    public void SetDrawing(bool on)
    {
        if (Result is not null || BezierDrawing == on) return;
        BezierDrawing = on;
        Pen = new();
        PenClosed = false;
        _penHistory.Clear();
        // Demo sessions leave the saved choice alone.
        if (!IsDemo) { _settings.BezierDraw = on; _settings.Save(); }
    }

    /// <summary>Saves the pen's path as it is now, to undo back to.</summary>
    public void PenSnapshot() => _penHistory.Add((Pen.ToList(), PenClosed));

    public void UndoPen()
    {
        // Undo does nothing once graded or with the pen off.
        if (Result is not null || !BezierDrawing || _penHistory.Count == 0) return;
        (List<PenAnchor> pen, bool closed) = _penHistory[^1];
        _penHistory.RemoveAt(_penHistory.Count - 1);
        Pen = pen;
        PenClosed = closed;
    }

    /// <summary>Seconds left in a Spot round, less the penalties for wrong taps.</summary>
    public double SpotRemaining(double at) => SpotStartedAt is { } s ? Math.Max(0, SpotPuzzle.Duration - (at - s) - SpotPenalty) : SpotPuzzle.Duration;

    /// <summary>A tap on a tile. The first tap starts the clock; a wrong tap costs three seconds
    /// when timed, and untimed the third wrong tap ends the round.</summary>
    public void SpotTap(int tile)
    {
        if (Puzzle is not SpotPuzzle puzzle || Result is not null || ShowIntro) return;
        double now = Clock.Now;
        SpotStartedAt ??= now;
        // Once a timed round's time is gone, taps are ignored.
        if (SpotTimed && SpotRemaining(now) <= 0) return;
        if (tile == puzzle.Levels[SpotLevel].OddIndex)
        {
            SpotFound++;
            // The level stops at the last one; further finds still count.
            SpotLevel = Math.Min(SpotLevel + 1, puzzle.Levels.Count - 1);
            SpotLastMiss = null;
            SpotLastChange = now;
            OnSpot?.Invoke(true);
        }
        else
        {
            // Time penalties apply only to timed rounds; untimed rounds spend lives instead.
            if (SpotTimed) SpotPenalty += SpotPuzzle.Penalty;
            SpotLastMiss = tile;
            SpotMisses++;
            SpotLastChange = now;
            OnSpot?.Invoke(false);
            if (!SpotTimed && SpotMisses >= SpotPuzzle.Lives)
            {
                if (OnTimeUp is { } up) up(); else Submit();
            }
        }
    }

    /// <summary>A timed Spot round ends by the stopwatch, not by feel.</summary>
    public void SpotTick(double at)
    {
        // Untimed rounds never end here, and a timed one ends only after its first tap has started
        // the clock.
        if (!SpotTimed || Result is not null || SpotStartedAt is null || SpotRemaining(at) > 0) return;
        if (OnTimeUp is { } up) up(); else Submit();
    }

    /// <summary>Nudges the current answer by the given offset.</summary>
    public void Nudge(double dx, double dy)
    {
        if (Result is not null || ShowIntro) return;
        switch (Puzzle)
        {
            case CentrePuzzle:
                Point = new(Point.X + dx, Point.Y + dy);
                break;
            case BisectPuzzle p:
                P tangent = p.Tangent(T);
                double distance = dx * tangent.X + dy * tangent.Y;
                // Only the movement along the tangent counts, scaled to the parameter. 8 px on a
                // length of 400 moves T by 0.02, kept within 0.03–0.97.
                T = Math.Min(0.97, Math.Max(0.03, T + distance / p.Length));
                break;
            case SpacingPuzzle p:
                // Every picked gap moves together, along the puzzle's axis.
                foreach (int i in Picked) Edges[i] += p.Vertical ? dy : dx;
                break;
            case KernPuzzle:
                foreach (int i in Picked) Offsets[i] += dx;
                break;
            case BezierPuzzle p:
                // With the pen on there is no selected handle to nudge.
                if (!BezierDrawing && Selected is { } h) Handles = p.Moving(h, new(Handles[h].X + dx, Handles[h].Y + dy), Handles);
                break;
        }
    }

    /// <summary>Moves the selection to the next handle, gap or letter.</summary>
    public void SelectNext()
    {
        (int first, int count)? range = Puzzle switch
        {
            SpacingPuzzle p => (1, p.Items.Count - 1),
            KernPuzzle k => (1, k.Letters.Count - 1),
            // With the pen on there are no handles to select.
            BezierPuzzle when !BezierDrawing => (0, Handles.Count),
            _ => null,
        };
        if (range is not { } r) return;
        (int first, int count) = r;
        // The second value is an exclusive bound, and the step wraps: with (1, 4) the selection
        // goes 1, 2, 3, 1.
        Selected = Selected is { } s && s + 1 < count ? s + 1 : first;
        // Stepping replaces any multiple selection with the one item.
        Picked = new() { Selected.Value };
    }

    /// <summary>Selects every movable spacing gap and kerning pair, as though each had been
    /// clicked.</summary>
    public void SelectAll()
    {
        if (Result is not null) return;
        if (Puzzle is KernPuzzle k) Picked = k.Movable.ToHashSet();
        if (Puzzle is SpacingPuzzle s) Picked = s.Movable.ToHashSet();
    }
}
