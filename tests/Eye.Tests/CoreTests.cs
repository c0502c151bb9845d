/*
 * Checks the Common install verbs against redirected user folders, the coverage of the string
 * tables, and the generation and scoring of Bezier puzzles. The install test points the XDG
 * variables into a temporary folder; on Linux, .NET reads ApplicationData from XDG_CONFIG_HOME and
 * LocalApplicationData from XDG_DATA_HOME. The strings test scans the sources under src for quoted
 * dotted keys and adds the keys the code builds at run time. It then requires each key in both en
 * and ar.
 */
using System.Text.RegularExpressions;
using Eye.Core;
using Valnovik.Common;

namespace Eye.Tests;

public class CoreTests
{
    [Fact]
    public void InstallCopiesTheProgramUninstallRemovesItAndDataStays()
    {
        var root = TestApp.TempDir();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        var product = new ProductInfo("EyeTest", "Eye", "eye", "1.1.1", "");
        var paths = AppPaths.ForCurrentUser(product);
        Assert.Equal(Path.Combine(root, "config", "Valnovik", "EyeTest"), paths.SettingsDir);

        // The test process does not run from InstallDir, so install copies every file under the
        // test's base directory, the Eye assembly included.
        Assert.False(SelfInstall.Run(product, ["install"]));
        Assert.True(File.Exists(Path.Combine(paths.InstallDir, "Eye.dll")));
        Assert.False(SelfInstall.Run(product, ["uninstall"]));
        Assert.False(Directory.Exists(paths.InstallDir));
        // With no argument or with an unknown one, Run returns true, meaning an ordinary launch.
        Assert.True(SelfInstall.Run(product, []));
        Assert.True(SelfInstall.Run(product, ["--other"]));
    }

    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time; two folders up from it is
    /// the folder that holds src.
    /// </summary>
    static string Root([System.Runtime.CompilerServices.CallerFilePath] string here = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here)!, "..", ".."));

    [Fact]
    public void StringsHasEveryKeyTheCodeReadsInBothLanguages()
    {
        // Matches a quoted lowercase word followed by one or more dot-separated parts, such as
        // "play.done".
        var literal = new Regex("\"([a-z]+(?:\\.[a-zA-Z0-9]+)+)\"");
        var keys = Directory.GetFiles(Path.Combine(Root(), "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => literal.Matches(File.ReadAllText(f)).Select(m => m.Groups[1].Value))
            .Where(k => !Regex.IsMatch(k, @"\.(dll|exe|png|json)$|^(en|ar)\.")).ToHashSet();
        foreach (var kind in Kinds.Daily)
        {
            var raw = kind.Raw();
            // These keys are built from kind.Raw() at run time, so the literal scan cannot find
            // them.
            keys.UnionWith([$"kind.{raw}.title", $"kind.{raw}.instruction", $"kind.{raw}.tip1", $"kind.{raw}.tip2", $"kind.{raw}.tip3", $"describe.{raw}"]);
            Assert.True(Strings.Has($"kind.{raw}.title", "en.short") && Strings.Has($"kind.{raw}.title", "ar.short"), raw);
        }
        // Adds the verdict key for every score from 0 to 100.
        keys.UnionWith(Enumerable.Range(0, 101).Select(Score.VerdictKey));
        keys.UnionWith(new[] { "same", "trained", "close", "noticeable", "different" }.Select(b => "colourWords." + b));
        keys.UnionWith(Enum.GetValues<PieceShape>().Select(s => "shape." + s.Raw()));

        // Confirms the scan found keys at all, so an empty set cannot pass the check below.
        Assert.Contains("play.done", keys);
        Assert.DoesNotContain(keys, k => !Strings.Has(k, "en") || !Strings.Has(k, "ar"));
    }

    [Fact]
    public void BezierScoresTheTargetFullyAndTheStartLess()
    {
        var p = (BezierPuzzle)Daily.Puzzle(ChallengeKind.Bezier, "2026-03-01");
        // The same date always deals the same target.
        Assert.Equal(p.Target, ((BezierPuzzle)Daily.Puzzle(ChallengeKind.Bezier, "2026-03-01")).Target);
        Assert.InRange(p.Anchors.Count, 2, 4);
        // Two handles per segment between consecutive anchors.
        Assert.Equal(2 * (p.Anchors.Count - 1), p.Target.Count);
        var inside = new R(Board.Margin, Board.Margin, Board.Width - 2 * Board.Margin, Board.Height - 2 * Board.Margin);
        Assert.All(p.Target.Concat(p.Anchors), h => Assert.True(inside.Contains(h)));

        Assert.Equal(100, Score.Points(p.Error(p.Target, 40), ChallengeKind.Bezier));
        Assert.True(Score.Points(p.Error(p.Start, 40), ChallengeKind.Bezier) < 50);
        // A move far outside the board is clamped to its corner at (0, Board.Height), and the
        // other handles stay where they were.
        var moved = p.Moving(0, new P(-50, 900), p.Target);
        Assert.Equal(new P(0, Board.Height), moved[0]);
        Assert.Equal(p.Target[1], moved[1]);
    }

    [Fact]
    public void BezierPenReadsTheDrawnPathAndFewerThanTwoAnchorsAreNotACurve()
    {
        var p = (BezierPuzzle)Daily.Puzzle(ChallengeKind.Bezier, "2026-03-02");
        // Each anchor takes its in-handle from target 2k-1 and its out-handle from target 2k; the
        // first and last anchors use the anchor itself where they have no handle.
        var pen = p.Anchors.Select((a, k) => new PenAnchor(a,
            k > 0 ? p.Target[2 * k - 1] : a, k < p.Anchors.Count - 1 ? p.Target[2 * k] : a, false)).ToList();
        Assert.True(p.Error(pen, false) < 0.01);
        // Closing the same path adds a segment, so its error is larger.
        Assert.True(p.Error(pen, true) > p.Error(pen, false));

        var one = p.Error([new PenAnchor(p.Anchors[0])], false);
        // A single anchor is not a curve, and its error is at least 999.
        Assert.True(one >= 999);
        var summary = Strings.Summary(new RoundResult(ChallengeKind.Bezier, Score.Points(one, ChallengeKind.Bezier), one, 1));
        // The summary for such a round is the bezier.notCurve text with n = 1.
        Assert.Equal(Strings.T("bezier.notCurve", ("n", 1)), summary);
    }
}
