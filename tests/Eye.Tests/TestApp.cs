/*
 * Sets up the shared test environment: a headless Avalonia app built on the program's own App and
 * drawn with Skia. It also provides one fresh folder per call, and a perfect answer for whatever
 * round a Session is on. Test parallelization is turned off for the assembly, so the tests that
 * share Clock and the process environment run one at a time.
 */
using Avalonia;
using Avalonia.Headless;
using Eye.App;
using Eye.Core;

[assembly: AvaloniaTestApplication(typeof(Eye.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eye.Tests;

/// <summary>The program's own App (its theme and AvaloniaKernFonts), headless, drawn with Skia.</summary>
public static class TestApp
{
    /// <summary>
    /// UseHeadlessDrawing = false lets Skia really render, which gives real text measurement and
    /// real font outlines.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Eye.App.App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    public static string TempDir()
    {
        // A new GUID folder for each call, so no two tests share settings or history files.
        var dir = Path.Combine(Path.GetTempPath(), "eye-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>The perfect answer to the round the session is on.</summary>
    public static void Answer(Session s)
    {
        // Sets each kind's state to its target; all offsets at zero is the perfect kerning, and a
        // puzzle type not listed is left unchanged.
        switch (s.Puzzle)
        {
            case CentrePuzzle p: s.Point = p.Target; break;
            case BisectPuzzle: s.T = 0.5; break;
            case SpacingPuzzle p: s.Edges = p.Ideal.ToList(); break;
            case KernPuzzle p: s.Offsets = p.Letters.Select(_ => 0d).ToList(); break;
            case ColourPuzzle p: s.Colour = p.Target; break;
            case SpotPuzzle p:
                // SpotLevel is read afresh on each tap, so every tap hits the odd tile of the
                // level that is current at that moment.
                for (int i = 0; i < 30; i++) s.SpotTap(p.Levels[s.SpotLevel].OddIndex);
                break;
            case BezierPuzzle p: s.Handles = p.Target.ToList(); break;
        }
    }
}
