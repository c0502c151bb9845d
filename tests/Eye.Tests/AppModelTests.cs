/*
 * Tests that drive AppModel, Settings and History against a fresh temporary folder. Most of them
 * build a second AppModel or Settings on the same folder, so the assertions check what was written
 * to disk rather than what is held in memory. Play is the shared helper: it plays one round
 * perfectly by setting the answer through TestApp.Answer and then submitting.
 */
using Avalonia.Headless.XUnit;
using Eye.App;
using Eye.Core;

namespace Eye.Tests;

public class AppModelTests
{
    static void Play(AppModel model)
    {
        // The intro shows only for kinds whose intro has not been seen yet, so it is dismissed
        // only when present and the helper works for any round.
        if (model.Session!.ShowIntro) model.DismissIntro();
        TestApp.Answer(model.Session);
        model.Submit();
    }

    [AvaloniaFact]
    public void ADailyRunLeftHalfWayContinuesReachesResultsAndIsKept()
    {
        var dir = TestApp.TempDir();
        var model = new AppModel(dir);
        model.StartDaily();
        Play(model); model.Next();
        // Leaves the daily run after two of its rounds, with no result screen reached.
        Play(model); model.GoHome();

        // A new model on the same folder has only the saved history and settings to resume from.
        model = new AppModel(dir);
        // Two of the day's rounds are saved, so five of the seven daily kinds remain.
        Assert.Equal(5, model.History.Remaining(model.Today).Count);
        model.StartDaily();
        Assert.Equal(Kinds.Daily[2], model.Session!.Puzzle.Kind);
        // RoundNumber counts from one, so the resumed run is on its third round.
        Assert.Equal(3, model.Session.RoundNumber);
        while (model.Screen == AppModel.ScreenKind.Play)
        {
            Play(model);
            model.Next();
        }

        Assert.Equal(AppModel.ScreenKind.Results, model.Screen);
        // Re-read from disk so the completed day is checked as it was saved.
        var day = new AppModel(dir).History.Days[model.Today];
        Assert.True(day.IsComplete);
        Assert.Equal(Kinds.Daily, day.Rounds.Select(r => r.Kind));
        Assert.All(day.Rounds, r => Assert.Equal(100, r.Points));
    }

    [AvaloniaFact]
    public void PracticeTalliesEachKindAndTimeUpSubmits()
    {
        var dir = TestApp.TempDir();
        var model = new AppModel(dir);
        model.Settings.TimerOn = true;
        model.StartPractice(ChallengeKind.Centre);
        model.DismissIntro();
        var limit = model.Session!.TimeLimit!.Value;
        // Moves the shared clock one past the time limit, so the next tick finds the time used up.
        Clock.Skew += limit + 1;
        model.Session.CountdownTick(Clock.Now);
        Assert.True(model.Session.IsRevealed);
        // The recorded time is capped at the limit, not the overrun.
        Assert.Equal(limit, model.Session.Result!.Seconds);
        model.Next();
        Play(model);

        var stats = new AppModel(dir).History.PracticeStatsFor(ChallengeKind.Centre);
        // The timed-out round and the perfectly answered one both count, and the best of them is
        // 100.
        Assert.Equal(2, stats.Played);
        Assert.Equal(100, stats.Best);
        Assert.Equal(ChallengeKind.Centre, model.Session.Puzzle.Kind);
    }

    [Fact]
    public void SettingsComeBackFromSettingsJson()
    {
        var path = Path.Combine(TestApp.TempDir(), "settings.json");
        var settings = new Settings(path) { TimerOn = true, SoundOn = false, BezierDraw = true, Language = "ar" };
        settings.IntroSeen["kern"] = 2;
        settings.Save();

        var back = new Settings(path);
        Assert.True(back.TimerOn);
        Assert.False(back.SoundOn);
        Assert.True(back.BezierDraw);
        Assert.Equal("ar", back.Language);
        Assert.Equal(2, back.IntroSeen["kern"]);

        // A file with only a language of "fr" loads with no language at all, while "ar" above
        // survived the round trip.
        File.WriteAllText(path, """{"language": "fr"}""");
        Assert.Null(new Settings(path).Language);
    }

    [Fact]
    public void AnUnreadableHistoryIsMovedAsideAndPlayGoesOn()
    {
        var dir = TestApp.TempDir();
        File.WriteAllText(Path.Combine(dir, "history.json"), "{ not json");
        var model = new AppModel(dir);
        Assert.Empty(model.History.Days);
        Assert.False(File.Exists(Path.Combine(dir, "history.json")));
        // The broken file is renamed to a single history-unreadable-*.json copy, and play starts
        // from an empty history.
        Assert.Single(Directory.GetFiles(dir, "history-unreadable-*.json"));
    }

    [Fact]
    public void TheStreakCountsCompleteDaysBackFromToday()
    {
        var history = new History();
        void Day(string key, int rounds, int points)
        {
            foreach (var kind in Kinds.Daily.Take(rounds)) history.Record(new RoundResult(kind, points, 0), key);
        }
        Day("2026-03-01", 7, 80);
        Day("2026-03-03", 7, 60);
        Day("2026-03-04", 7, 90);
        // The 5th has only three of its seven rounds, so it is not complete yet.
        Day("2026-03-05", 3, 100);
        // The unfinished 5th does not end the streak: the 4th and 3rd count, and the missing 2nd
        // stops it at 2.
        Assert.Equal(2, history.Streak("2026-03-05"));
        Day("2026-03-05", 7, 100);
        // Recording all seven kinds on the 5th completes it, so the streak grows to 3.
        Assert.Equal(3, history.Streak("2026-03-05"));
        // Measured from the 7th, the missing 6th gives a streak of 0.
        Assert.Equal(0, history.Streak("2026-03-07"));
        // The complete days score 80, 60, 90 and 100, which average 82.5, and the test expects 83.
        Assert.Equal(83, history.AverageTotal);
        Assert.Equal(100, history.BestTotal);
    }
}
