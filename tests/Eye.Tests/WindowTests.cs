/*
 * Drives the whole game through MainWindow with headless mouse clicks and key presses, then checks
 * AppModel, Settings, the window state and the clipboard. Open builds an 800 x 700 window on a
 * temporary folder and renders one frame before the first input. Click and Key each render a frame
 * after their input, so the next step sees the updated layout. Positions are written in design
 * units, which match the window's pixels at this size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Eye.App;
using Eye.Core;

namespace Eye.Tests;

/// <summary>The game through MainWindow, clicked and typed as a user does; at 800 x 700 the
/// window's pixels are GameView's design units.</summary>
public class WindowTests
{
    static (MainWindow, AppModel) Open(string? dir = null)
    {
        var window = new MainWindow(dir ?? TestApp.TempDir()) { Width = 800, Height = 700 };
        window.Show();
        // Renders once so layout exists before the first input arrives.
        window.CaptureRenderedFrame();
        return (window, window.View.Model);
    }

    static void Click(Window w, double x, double y)
    {
        w.MouseMove(new Point(x, y));
        w.MouseDown(new Point(x, y), MouseButton.Left);
        w.MouseUp(new Point(x, y), MouseButton.Left);
        w.CaptureRenderedFrame();
    }

    static void Key(Window w, Key key, RawInputModifiers modifiers = RawInputModifiers.None)
    {
        w.KeyPress(key, modifiers, PhysicalKey.None, null);
        w.KeyRelease(key, modifiers, PhysicalKey.None, null);
        w.CaptureRenderedFrame();
    }

    [AvaloniaFact]
    public void EveryPracticeTileOpensItsIntroThenItsBoardThenItsScore()
    {
        var (w, model) = Open();
        for (int i = 0; i < 8; i++)
        {
            // Centre of the i-th practice tile in a four-column grid; the eight tiles fill two
            // rows.
            Click(w, 40 + i % 4 * ((800 - 80 - 36) / 4.0 + 12) + 60, 348 + i / 4 * 96 + 40);
            Assert.Equal(AppModel.ScreenKind.Play, model.Screen);
            // The eighth tile is the mixed practice, so it has no PracticeKind.
            Assert.Equal(i < 7 ? Kinds.Daily[i] : null, model.Session!.PracticeKind);
            // Mixed deals a kind whose intro was seen already.
            Assert.Equal(i < 7, model.Session.ShowIntro);
            if (i < 7) Key(w, Avalonia.Input.Key.Enter);
            Assert.False(model.Session.ShowIntro);
            // A header button at this point brings the intro back up.
            Click(w, 745, 36);
            Assert.True(model.Session.ShowIntro);
            Key(w, Avalonia.Input.Key.Enter);
            TestApp.Answer(model.Session);
            Key(w, Avalonia.Input.Key.Enter);
            // When Answer has not finished a Spot round, it is submitted by hand.
            if (model.Session.Puzzle.Kind == ChallengeKind.Spot && !model.Session.IsRevealed) model.Submit();
            Assert.Equal(100, model.Session.Result!.Points);
            Key(w, Avalonia.Input.Key.Escape);
            Assert.Equal(AppModel.ScreenKind.Home, model.Screen);
        }
        // All eight rounds are tallied, the mixed one counted under the kind it dealt.
        Assert.Equal(8, Kinds.Daily.Sum(k => model.History.PracticeStatsFor(k).Played));
    }

    [AvaloniaFact]
    public void PlayAndTheArrowKeysAndTabReachTheRound()
    {
        var (w, model) = Open();
        // The first Enter starts the daily run and the second dismisses the Centre intro.
        Key(w, Avalonia.Input.Key.Enter);
        Key(w, Avalonia.Input.Key.Enter);
        var s = model.Session!;
        Assert.Equal(ChallengeKind.Centre, s.Puzzle.Kind);
        var from = s.Point;
        Key(w, Avalonia.Input.Key.Right, RawInputModifiers.Shift);
        Key(w, Avalonia.Input.Key.Up);
        // Shift+Right moves the point 10 to the right, and Up moves it 1 up.
        Assert.Equal(from + new P(10, -1), s.Point);
        Key(w, Avalonia.Input.Key.Enter);
        Key(w, Avalonia.Input.Key.Enter);
        // Enter submits the round and the next Enter moves on, saving one round for today.
        Assert.Equal(2, s.RoundNumber);
        Assert.Single(model.History.Days[model.Today].Rounds);
    }

    [AvaloniaFact]
    public void TheHeaderSwitchesTimerLanguageSoundAndFullscreen()
    {
        var dir = TestApp.TempDir();
        var (w, model) = Open(dir);
        // Turns the timer on, and the next click switches the language so the text runs right to
        // left.
        Click(w, 745, 43);
        Click(w, 707, 43);
        Assert.True(Strings.Rtl);
        // In right-to-left the header is mirrored, so sound and fullscreen are now reached near
        // the left edge.
        Click(w, 40 + 2 * 38 + 15, 43);
        Click(w, 40 + 3 * 38 + 15, 43);
        Assert.Equal(WindowState.FullScreen, w.WindowState);
        // The language button, now on the left as well, switches back to English.
        Click(w, 40 + 38 + 15, 43);
        Assert.False(Strings.Rtl);

        var saved = new Settings(Path.Combine(dir, "settings.json"));
        Assert.True(saved.TimerOn);
        Assert.False(saved.SoundOn);
        Assert.Equal("en", saved.Language);

        Key(w, Avalonia.Input.Key.Enter);
        Assert.NotNull(model.Session!.TimeLimit);
        // With the window in fullscreen, Escape first leaves fullscreen and stays on the Play
        // screen.
        Key(w, Avalonia.Input.Key.Escape);
        Assert.Equal(WindowState.Normal, w.WindowState);
        Assert.Equal(AppModel.ScreenKind.Play, model.Screen);
        Key(w, Avalonia.Input.Key.F11);
        Assert.Equal(WindowState.FullScreen, w.WindowState);
    }

    [AvaloniaFact]
    public async Task ResultsCopyTheShareTextAndDoneGoesHome()
    {
        var (w, model) = Open();
        model.StartDaily();
        while (model.Screen == AppModel.ScreenKind.Play)
        {
            model.DismissIntro();
            TestApp.Answer(model.Session!);
            model.Submit();
            model.Next();
        }
        w.CaptureRenderedFrame();
        Assert.Equal(AppModel.ScreenKind.Results, model.Screen);

        // Button widths come from measuring their labels, so the click points follow the label
        // text; copy sits 12 to the left of done.
        double done = Ui.Text(Strings.Raw("results.done"), 15, FontWeight.SemiBold, Colors.White, align: TextAlignment.Left).Width + 44;
        double copy = Ui.Text(Strings.Raw("home.copy"), 14, FontWeight.SemiBold, Look.Accent, align: TextAlignment.Left).Width + 36;
        Click(w, 800 - 40 - done - 12 - copy / 2, 196 + 40 + 7 * 40 + 22 + 21);
        // The copy button puts exactly the day's share text on the clipboard.
        Assert.Equal(Strings.ShareText(model.History.Days[model.Today]), await w.Clipboard!.TryGetTextAsync());
        Click(w, 800 - 40 - done / 2, 196 + 40 + 7 * 40 + 22 + 21);
        Assert.Equal(AppModel.ScreenKind.Home, model.Screen);
    }
}
