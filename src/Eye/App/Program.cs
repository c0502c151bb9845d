using System.Runtime.InteropServices;
using Valnovik.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Fonts;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.Themes.Fluent;
using Eye.Core;

namespace Eye.App;

/// <summary>When each session entered its current index, for the timer: a session that moves to a new
/// index gets a fresh mark.</summary>
internal static class SessionEnterExtension
{
    private sealed class Entered { public double At; public int Index = -1; }
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Session, Entered> Seen = new();

    public static double ClockStartFor(this Session s)
    {
        var box = Seen.GetOrCreateValue(s);
        if (box.Index != s.Index) { box.Index = s.Index; box.At = Clock.Now; }
        return box.At;
    }
}

/// <summary>Letter layout from Avalonia's own shaping: each letter's position comes from the whole
/// word as shaped, its outline from the letter shaped on its own. A word whose letters do not advance
/// from left to right is rejected.</summary>
public sealed class AvaloniaKernFonts : IKernFonts
{
    private sealed record Face(string Id, FontFamily Family, FontWeight Weight, FontStyle Style, string Display);

    // Families by name. The wanted set is filtered to what the system actually has; Segoe UI Bold
    // comes first.
    private static readonly (string Family, FontWeight Weight, FontStyle Style, string Display)[] Wanted =
    {
        ("Segoe UI", FontWeight.Bold, FontStyle.Normal, "Segoe UI Bold"),
        ("Segoe UI", FontWeight.Black, FontStyle.Normal, "Segoe UI Black"),
        ("Segoe UI", FontWeight.Light, FontStyle.Normal, "Segoe UI Light"),
        ("Segoe UI", FontWeight.SemiBold, FontStyle.Italic, "Segoe UI Semibold Italic"),
        ("Arial", FontWeight.Bold, FontStyle.Normal, "Arial Bold"),
        ("Arial Black", FontWeight.Black, FontStyle.Normal, "Arial Black"),
        ("Georgia", FontWeight.Regular, FontStyle.Normal, "Georgia"),
        ("Georgia", FontWeight.Bold, FontStyle.Italic, "Georgia Bold Italic"),
        ("Times New Roman", FontWeight.Regular, FontStyle.Normal, "Times New Roman"),
        ("Cambria", FontWeight.Bold, FontStyle.Normal, "Cambria Bold"),
        ("Calibri", FontWeight.Bold, FontStyle.Normal, "Calibri Bold"),
        ("Verdana", FontWeight.Bold, FontStyle.Normal, "Verdana Bold"),
        ("Trebuchet MS", FontWeight.Bold, FontStyle.Normal, "Trebuchet MS Bold"),
        ("Constantia", FontWeight.Regular, FontStyle.Italic, "Constantia Italic"),
        ("Bahnschrift", FontWeight.SemiBold, FontStyle.Normal, "Bahnschrift"),
        ("Palatino Linotype", FontWeight.Regular, FontStyle.Normal, "Palatino Linotype"),
        ("Franklin Gothic Medium", FontWeight.Regular, FontStyle.Normal, "Franklin Gothic"),
        ("Candara", FontWeight.Bold, FontStyle.Normal, "Candara Bold"),

        // Faces found on other systems; where they are missing, the probe below drops them.
        ("Helvetica Neue", FontWeight.Bold, FontStyle.Normal, "Helvetica Neue Bold"),
        ("Avenir Next", FontWeight.SemiBold, FontStyle.Normal, "Avenir Next"),
        ("Futura", FontWeight.Medium, FontStyle.Normal, "Futura"),
        ("Baskerville", FontWeight.Regular, FontStyle.Normal, "Baskerville"),
    };

    private readonly List<Face> _faces = new();

    public AvaloniaKernFonts()
    {
        // The installed families, asked of the font manager.
        var have = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try { foreach (var family in FontManager.Current.SystemFonts) have.Add(family.Name); }
        catch { /* no font collection reachable: keep every wanted face, and let each Layout fail on its own */ }

        foreach (var w in Wanted)
        {
            if (have.Count > 0 && !have.Contains(w.Family)) continue;
            _faces.Add(new Face($"{w.Family}|{(int)w.Weight}|{w.Style}", new FontFamily(w.Family),
                                w.Weight, w.Style, w.Display));
        }
        if (_faces.Count == 0)
            _faces.Add(new Face("default", FontFamily.Default, FontWeight.Bold, FontStyle.Normal, "Bold"));
    }

    public IReadOnlyList<string> Faces => _faces.Select(f => f.Id).ToList();

    private static FormattedText Shape(string text, Face f, double size) =>
        new(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(f.Family, f.Style, f.Weight, FontStretch.Normal), size, Brushes.Black);

    public KernLayout? Layout(string word, string face, double size)
    {
        var f = _faces.FirstOrDefault(x => x.Id == face);
        if (f is null) return null;
        var whole = Shape(word, f, size);
        var letters = new List<KernLetter>(word.Length);
        double previous = double.NegativeInfinity;
        for (var i = 0; i < word.Length; i++)
        {
            var at = whole.BuildHighlightGeometry(new Point(0, 0), i, 1)?.Bounds;
            if (at is not { Width: > 0 } advance) return null;
            if (advance.X <= previous + 0.01) return null;       // letters that do not advance: reject
            previous = advance.X;

            var alone = Shape(word[i].ToString(), f, size);
            var geometry = alone.BuildGeometry(new Point(0, -(alone.Baseline)));
            if (geometry is null) return null;
            var ink = geometry.Bounds;
            letters.Add(new KernLetter(geometry, advance.X, new R(ink.X, ink.Y, ink.Width, ink.Height)));
        }
        return new KernLayout(letters, whole.WidthIncludingTrailingWhitespace, f.Display);
    }
}

/// <summary>Session sounds, synthesised once at first use as a mono 16-bit 44.1 kHz PCM WAV, pinned
/// in memory and played asynchronously through winmm's PlaySound. Any failure is swallowed. Other
/// platforms: silent.</summary>
public static class Sounds
{
    private const int Rate = 44100;
    private const uint SndAsync = 1, SndNoDefault = 2, SndMemory = 4;

    [DllImport("winmm.dll")]
    private static extern bool PlaySound(nint sound, nint module, uint flags);

    private static readonly Dictionary<string, (byte[] Wav, GCHandle Pin)> Made = new();

    public static void Play(string kind)
    {
        if (!OperatingSystem.IsWindows()) return;
        try
        {
            if (!Made.TryGetValue(kind, out var made))
            {
                var wav = Wav(Synth(kind));
                made = (wav, GCHandle.Alloc(wav, GCHandleType.Pinned));
                Made[kind] = made;                               // one pin per process, never released
            }
            PlaySound(made.Pin.AddrOfPinnedObject(), 0, SndAsync | SndNoDefault | SndMemory);
        }
        catch { /* no sound device: stay silent */ }
    }

    private static short[] Synth(string kind)
    {
        short[] Render(double seconds, Func<double, double> f)
        {
            var n = (int)(seconds * Rate);
            var pcm = new short[n];
            for (var i = 0; i < n; i++)
            {
                double t = (double)i / Rate;
                double env = Math.Min(1, Math.Min(t / 0.003, (seconds - t) / 0.003));
                pcm[i] = (short)Math.Clamp(f(t) * env * 0.8 * 0.45 * 32767, -32767, 32767);
            }
            return pcm;
        }

        return kind switch
        {
            "hit" => Render(0.09, t => Math.Exp(-t / 0.018) *
                (0.7 * Math.Sin(2 * Math.PI * 2400 * t) + 0.3 * Math.Sin(2 * Math.PI * 3600 * t))),
            "miss" => Render(0.24, t => { double f = 185 - 40 * t;
                double v = Math.Sin(2 * Math.PI * f * t) + Math.Sin(2 * Math.PI * 3 * f * t) / 3 + Math.Sin(2 * Math.PI * 5 * f * t) / 5;
                return Math.Exp(-t / 0.09) * 0.6 * v; }),
            "great" => Render(0.90, t => { double d = t > 0.09 ? Math.Exp(-(t - 0.09) / 0.35) * 0.5 * Math.Sin(2 * Math.PI * 2093 * (t - 0.09)) : 0;
                return Math.Exp(-t / 0.35) * 0.5 * Math.Sin(2 * Math.PI * 1568 * t) + d; }),
            "start" => Render(0.26, t => Math.Min(1, t / 0.02) * Math.Exp(-t / 0.09) *
                (0.8 * Math.Sin(2 * Math.PI * 520 * t) + 0.2 * Math.Sin(2 * Math.PI * 1040 * t))),
            _ => Render(0.09, t => Math.Exp(-t / 0.025) * Math.Sin(2 * Math.PI * (900 * t - 3500 * t * t))),   // "tick"
        };
    }

    private static byte[] Wav(short[] samples)
    {
        using var s = new MemoryStream();
        using (var w = new BinaryWriter(s))
        {
            int data = samples.Length * 2;
            w.Write("RIFF"u8); w.Write(36 + data);
            w.Write("WAVE"u8); w.Write("fmt "u8); w.Write(16);
            w.Write((short)1);            // PCM
            w.Write((short)1);            // mono
            w.Write(Rate);
            w.Write(Rate * 2);             // byte rate
            w.Write((short)2);             // block align
            w.Write((short)16);            // bits
            w.Write("data"u8); w.Write(data);
            foreach (var v in samples) w.Write(v);
            w.Flush();
            return s.ToArray();
        }
    }
}

/// <summary>The operating system's reduce-motion preference. Windows: SPI_GETCLIENTAREAANIMATION
/// — answered once per launch, because a preference switched mid-game takes effect on the next one.
/// Other platforms always answer false.</summary>
public static class Motion
{
    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(uint action, uint param, out int value, uint winIni);
    private const uint GetClientAreaAnimation = 0x1042;

    public static bool Reduced()
    {
        if (!OperatingSystem.IsWindows()) return false;
        try { return SystemParametersInfo(GetClientAreaAnimation, 0, out int on, 0) && on == 0; }
        catch { return false; }
    }
}

internal static class Program
{
    internal static readonly ProductInfo Product = new("Eye", "Eye", "eye", "1.1.1", "");

    internal static string DataDir = AppPaths.ForCurrentUser(Product).SettingsDir;

    [STAThread]
    private static int Main(string[] args)
    {
        // An EYE_LANG override of "ar" or "en" picks the language before anything else.
        var overrideLang = Environment.GetEnvironmentVariable("EYE_LANG");
        if (overrideLang is "ar" or "en") Strings.Language = overrideLang;

        ValnovikApp.Initialize();

        // setup / install / uninstall; a no-op on an ordinary launch
        if (!SelfInstall.Run(Product, args)) return 0;

#if WINDOWS
        using var instance = SingleInstance.Claim(Product);
        if (instance == null) return 0;

        // A hidden WinForms window whose handle the single-instance channel uses to bring this
        // window forward or close it on request from another launch; it is never shown.
        using var channelForm = new System.Windows.Forms.Form { ShowInTaskbar = false };
        _ = channelForm.Handle;
        instance.BringForwardOnRequest(channelForm,
            () => Dispatcher.UIThread.Post(() => App.Main?.BringForward()),
            () => Dispatcher.UIThread.Post(() => App.Main?.Close()));
#endif

        Directory.CreateDirectory(DataDir);
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        return 0;
    }

    public static AppBuilder BuildAvaloniaApp() =>
        WithEyeFonts(AppBuilder.Configure<App>().UsePlatformDetect());

    /// <summary>Registers the fonts embedded under Assets/Fonts so a `fonts:Eye` resource key
    /// resolves.</summary>
    public static AppBuilder WithEyeFonts(AppBuilder b) => b.ConfigureFonts(fm =>
        fm.AddFontCollection(new EmbeddedFontCollection(new Uri("fonts:Eye", UriKind.Absolute),
                                                       new Uri("avares://Eye/Assets/Fonts", UriKind.Absolute))));
}

public sealed class App : Application
{
    public static MainWindow? Main;

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        RequestedThemeVariant = ThemeVariant.Default;
        // Letter layout for the puzzles, from Avalonia's own text shaping.
        Puzzle.Fonts = new AvaloniaKernFonts();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Main = new MainWindow(Program.DataDir);
            desktop.MainWindow = Main;
        }
        base.OnFrameworkInitializationCompleted();
    }
}

public sealed class MainWindow : Window
{
    public readonly GameView View;
    private WindowState _beforeFull = WindowState.Normal;
    private readonly AppModel _model;

    public MainWindow(string dataDir)
    {
        Title = "Eye";
        Width = 1000; Height = 840;
        // The window may be shrunk below this floor only by the screen fit on open.
        MinWidth = 640; MinHeight = 560;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        FlowDirection = FlowDirection.LeftToRight;          // the chrome stays left-to-right
        // The window icon, embedded as a resource.
        var icon = typeof(MainWindow).Assembly.GetManifestResourceStream("Eye.icon.png");
        if (icon is not null) Icon = new WindowIcon(icon);

        // The model; its sound hook plays only while sound is switched on.
        _model = new AppModel(dataDir) { Sound = k => { if (ModelSoundOn) Sounds.Play(k); } };
        // The saved language applies unless EYE_LANG is set.
        if (Environment.GetEnvironmentVariable("EYE_LANG") == null && _model.Settings.Language is { } lang)
            Strings.Language = lang;
        View = new GameView(_model)
        {
            ReduceMotion = Motion.Reduced(),
            IsFullScreen = () => WindowState == WindowState.FullScreen,
            ToggleFullScreen = ToggleFullScreen,
            Copy = text => Clipboard?.SetTextAsync(text)
        };
        Content = View;
        FollowTheme();
        ActualThemeVariantChanged += (_, _) => FollowTheme();
        // Escape is seen here on its way down, before the game view handles it.
        AddHandler(KeyDownEvent, (_, e) => OnKeyDown(e), RoutingStrategies.Tunnel);
        // Once open: fit the screen and give the game view keyboard focus.
        Opened += (_, _) => { FitToScreen(); View.Focus(); };
    }

    private bool ModelSoundOn => _model.Settings.SoundOn;

    private void FollowTheme()
    {
        Look.Dark = ActualThemeVariant == ThemeVariant.Dark;
        Ui.ClearCache();
        View.InvalidateVisual();
    }

    /// <summary>Shrinks to 92% of the working area when the default size would not fit, and centres
    /// the window there — only ever down: a larger screen keeps the default.</summary>
    private void FitToScreen()
    {
        if (Screens.ScreenFromWindow(this) is not { } screen) return;
        var area = screen.WorkingArea.Size.ToSize(screen.Scaling);
        double w = Math.Min(Width, area.Width * 0.92), h = Math.Min(Height, area.Height * 0.92);
        if (w < Width || h < Height)
        {
            Width = w;
            Height = h;
            Position = new PixelPoint(screen.WorkingArea.X + (int)((screen.WorkingArea.Width - w * screen.Scaling) / 2),
                                      screen.WorkingArea.Y + (int)((screen.WorkingArea.Height - h * screen.Scaling) / 2));
        }
    }

    public void ToggleFullScreen()
    {
        if (WindowState == WindowState.FullScreen) WindowState = _beforeFull;
        else { _beforeFull = WindowState; WindowState = WindowState.FullScreen; }
    }

    /// <summary>A second launch asked for this window: restore it if minimized, show it, and
    /// activate it.</summary>
    public void BringForward()
    {
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Show();
        Activate();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape leaves fullscreen while on the game screen, before the game handles it.
        if (e.Key == Key.Escape && WindowState == WindowState.FullScreen &&
            _model.Screen == AppModel.ScreenKind.Play)
        {
            ToggleFullScreen();
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }
}

/// <summary>Elapsed seconds since the clock's first use plus a test skew.</summary>
public static class Clock
{
    public static double Skew;
    public static double Now => Watch.Elapsed.TotalSeconds + Skew;
    private static readonly System.Diagnostics.Stopwatch Watch = System.Diagnostics.Stopwatch.StartNew();
}
