using Eye.Core;
using System;
using System.IO;

namespace Eye.App;

/// <summary>The whole app's state: the screen, the saved history with its settings, and the
/// round in progress.</summary>
public sealed class AppModel
{
    /// <summary>Which screen is up.</summary>
    public enum ScreenKind { Home, Play, Results }

    public ScreenKind Screen = ScreenKind.Home;
    public History History;
    public Session? Session;
    public string? ResultsDay;
    public readonly Settings Settings;
    private readonly HistoryStore _store;
    public Action<string>? Sound;
    /// <summary>When the screen last changed — the transition the view draws.</summary>
    public double ScreenSince = Clock.Now;

    /// <summary>Settings and the round history are kept in <paramref name="dataDir"/>.</summary>
    public AppModel(string dataDir)
    {
        Settings = new(Path.Combine(dataDir, "settings.json"));
        _store = new(Path.Combine(dataDir, "history.json"));
        History = _store.Load();
    }

    public string Today => DayKey.Today();
    public DailyResult? TodayResult => History.Days.TryGetValue(Today, out DailyResult? r) ? r : null;

    /// <summary>Whether this challenge's first-start page still has its say-once lesson to give.</summary>
    private bool WantsIntro(ChallengeKind k) => !Settings.IntroSeen.TryGetValue(Kinds.Raw(k), out int n) || n < 1;

    /// <summary>Dismissing the page: count the start as seen and turn the clock on.</summary>
    public void DismissIntro()
    {
        if (Session is not { } s) return;
        string key = Kinds.Raw(s.Puzzle.Kind);
        Settings.IntroSeen[key] = (Settings.IntroSeen.TryGetValue(key, out int n) ? n : 0) + 1;
        Settings.Save();
        Session.ShowIntro = false;
        Sound?.Invoke("start");
    }

    /// <summary>The read-at-any-time lesson — the info chip on the play screen.</summary>
    public void ShowIntro()
    {
        if (Session is { } s && !s.IsRevealed) s.ShowIntro = true;
    }

    public void StartDaily()
    {
        string day = Today;
        var left = History.Remaining(day);
        if (left.Count == 0) { ShowResults(day); return; }
        int played = History.Days.TryGetValue(day, out DailyResult? r) ? r.Rounds.Count : 0;
        Open(Session.Daily(day, left, played, WantsIntro, Settings));
    }

    public void StartPractice(ChallengeKind? kind) => Open(Session.Practice(kind, WantsIntro, Settings));

    private void Open(Session s)
    {
        s.OnTimeUp = Submit;
        s.OnSpot = hit => Sound?.Invoke(hit ? "hit" : "miss");
        Session = s;
        Go(ScreenKind.Play);
    }

    public void Submit()
    {
        if (Session?.Submit() is not { } result) return;
        switch (Session.Mode)
        {
            case Session.ModeKind.Daily: History.Record(result, Session.Day ?? Today); break;
            case Session.ModeKind.Practice:
                History.RecordPractice(result);
                break;
            default:
                return;
        }
        Sound?.Invoke(result.Points >= 90 ? "great" : "done");
        SaveHistory();
    }

    public void Next()
    {
        if (Session is null) return;
        if (Session.Advance()) return;
        if (Session.Mode == Session.ModeKind.Daily) ShowResults(Session.Day ?? Today);
    }

    public void ShowResults(string day)
    {
        ResultsDay = day; Session = null; Go(ScreenKind.Results);
    }

    public void GoHome()
    {
        Session = null; Go(ScreenKind.Home);
    }

    private void Go(ScreenKind s)
    {
        Screen = s; ScreenSince = Clock.Now;
    }

    private void SaveHistory()
    {
        try { _store.Save(History); } catch { /* a history that cannot be written does not stop the game */ }
    }
}
