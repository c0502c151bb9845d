/*
 * Plays single rounds through BoardView with synthetic pointer input, checking the Session each
 * gesture changes. Round builds a one-kind daily session for a fixed date, with its own settings
 * file in a temporary folder. It returns the session, a BoardView on it and the puzzle cast to its
 * expected type. Drag sends the full gesture: a press, three moves (no movement, halfway, full
 * distance) and a release. Each Move carries the press point together with the current point. Many
 * tests submit partway through and then drag again, to check that a scored round no longer
 * changes.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Eye.App;
using Eye.Core;

namespace Eye.Tests;

/// <summary>Rounds played through BoardView as GameView drives it: Down, Move, Up, and Click for a plain tap;
/// on one day's puzzles, so every run plays the same boards.</summary>
public class BoardTests
{
    static readonly KeyModifiers None = KeyModifiers.None;
    /// <summary>
    /// A fixed date gives the same puzzles on every run, as CoreTests checks for the Bezier kind.
    /// </summary>
    const string Day = "2026-03-01";

    static (Session, BoardView, T) Round<T>(ChallengeKind kind, Settings? settings = null) where T : Puzzle
    {
        // The cast to T fails if the kind deals a different puzzle type.
        var s = Session.Daily(Day, [kind], 0, _ => false, settings ?? new Settings(Path.Combine(TestApp.TempDir(), "settings.json")));
        return (s, new BoardView(s), (T)s.Puzzle);
    }

    static void Drag(BoardView b, P from, P to, KeyModifiers modifiers = KeyModifiers.None)
    {
        b.Down(from, modifiers);
        b.Move(from, from, modifiers);
        // Halfway point from P.Lerp at 0.5, so the board sees an intermediate position before the
        // end.
        b.Move(from, P.Lerp(from, to, 0.5), modifiers);
        b.Move(from, to, modifiers);
        b.Up();
    }

    static P Centre(R r) => new(r.MidX, r.MidY);

    [AvaloniaFact]
    public void CentreAndBisectArePlayedByDragging()
    {
        var (s, b, p) = Round<CentrePuzzle>(ChallengeKind.Centre);
        // Grabs the point off its centre; the drag must keep that offset so that moving by Target
        // - Start lands the point exactly on Target.
        var grip = new P(p.Start.X + 3, p.Start.Y - 2);
        b.Down(grip, None);
        b.Move(grip, grip + (p.Target - p.Start), None);
        // Submitted while the pointer is still down; the later moves in the same drag must not
        // shift the scored point.
        Assert.Equal(100, s.Submit()!.Points);
        b.Move(grip, grip, None);
        b.Up();
        Assert.Equal(p.Target, s.Point);
        // A new drag after submission leaves the point on Target as well.
        Drag(b, p.Target, p.Start);
        Assert.Equal(p.Target, s.Point);

        var (s2, b2, line) = Round<BisectPuzzle>(ChallengeKind.Bisect);
        // A press at y 5 to 8, away from the line, moves nothing, so T stays at StartT.
        Drag(b2, new P(line.PointAt(0.5).X, 5), new P(line.PointAt(0.5).X, 8));
        Assert.Equal(line.StartT, s2.T);
        // Grabbing the marker where StartT puts it and dragging it to the midpoint sets T to 0.5
        // exactly.
        Drag(b2, line.PointAt(line.StartT), line.PointAt(0.5));
        Assert.Equal(100, s2.Submit()!.Points);
    }

    [AvaloniaFact]
    public void SpacingPicksShiftPicksAndNeverCrosses()
    {
        var (s, b, p) = Round<SpacingPuzzle>(ChallengeKind.Spacing);
        P Along(double d) => p.Vertical ? new P(0, d) : new P(d, 0);
        // The item the test picks first and expects still picked at the end.
        int last = p.Items.Count - 2;
        var frame = Centre(p.FrameOf(last, s.Edges[last]));
        // A plain tap is sent as Down, Up and then Click, the way GameView reports it.
        b.Down(frame, None);
        b.Up();
        b.Click(frame);
        Assert.Equal([last], s.Picked);
        Assert.Equal(last, s.Selected);

        var first = Centre(p.FrameOf(1, s.Edges[1]));
        // Shift on press adds item 1 to the picks instead of replacing them.
        b.Down(first, KeyModifiers.Shift);
        b.Up();
        Assert.Equal(new HashSet<int> { 1, last }, s.Picked);
        var before = s.Edges.ToList();
        // Dragging one picked item by 3 moves every picked edge by 3, checked to six decimal
        // places.
        Drag(b, first, first + Along(3));
        Assert.Equal(before[1] + 3, s.Edges[1], 6);
        Assert.Equal(before[last] + 3, s.Edges[last], 6);

        // Taps each movable item and drags it onto its ideal edge; afterwards the only pick left
        // is the last item.
        foreach (var i in p.Movable)
        {
            var at = Centre(p.FrameOf(i, s.Edges[i]));
            b.Down(at, None);
            b.Up();
            b.Click(at);
            Drag(b, at, at + Along(p.Ideal[i] - s.Edges[i]));
        }
        Assert.Equal([last], s.Picked);
        // An error below 1e-9 means every edge sits on its ideal.
        Assert.True(p.Error(s.Edges) < 1e-9);

        var grip = Centre(p.FrameOf(1, s.Edges[1]));
        // A drag 1000 to the left is stopped where item 1 starts right at the end of item 0 (its
        // edge plus its length along the axis), so the items never cross.
        Drag(b, grip, grip + Along(-1000));
        Assert.Equal(s.Edges[0] + p.Items[0].Along, s.Edges[1], 6);
        grip = Centre(p.FrameOf(1, s.Edges[1]));
        Drag(b, grip, grip + Along(p.Ideal[1] - s.Edges[1]));
        Assert.Equal(100, s.Submit()!.Points);
        // After submission the drag leaves item 1 on its ideal.
        Drag(b, grip, grip + Along(5));
        Assert.Equal(p.Ideal[1], s.Edges[1], 6);
    }

    [AvaloniaFact]
    public void KernMovesThePickedLettersOfTheProgramsOwnFonts()
    {
        var (s, b, p) = Round<KernPuzzle>(ChallengeKind.Kern);
        // The outline is an Avalonia Geometry or a subclass of it, drawn from the program's own
        // fonts.
        Assert.IsType<Avalonia.Media.Geometry>(p.Letters[0].Outline, exactMatch: false);
        // Screen centre of letter i: the origin plus the letter's x, its current offset and its
        // bounds' midpoint; y is the baseline plus the bounds' vertical midpoint.
        P Box(int i) => new(p.OriginX + p.Letters[i].X + s.Offsets[i] + p.Letters[i].Bounds.MidX, p.Baseline + p.Letters[i].Bounds.MidY);

        var firstLetter = Box(0);
        b.Down(firstLetter, None);
        b.Up();
        // A tap on the first letter leaves letter 1 picked, not letter 0.
        Assert.Equal([1], s.Picked);

        foreach (var i in p.Movable)
        {
            var at = Box(i);
            // Dragging each movable letter left by its own offset brings every offset back to
            // zero, the perfect answer.
            Drag(b, at, at + new P(-s.Offsets[i], 0));
        }
        Assert.Equal(100, s.Submit()!.Points);

        var (s2, b2, p2) = Round<KernPuzzle>(ChallengeKind.Kern);
        // Offsets set to zero, so letter centres can be found without adding any offset.
        s2.Offsets = p2.Letters.Select(_ => 0d).ToList();
        var one = new P(p2.OriginX + p2.Letters[1].X + p2.Letters[1].Bounds.MidX, p2.Baseline + p2.Letters[1].Bounds.MidY);
        var two = new P(p2.OriginX + p2.Letters[^2].X + p2.Letters[^2].Bounds.MidX, p2.Baseline + p2.Letters[^2].Bounds.MidY);
        // Shift-tap adds the second-to-last letter to the picks.
        b2.Down(two, KeyModifiers.Shift);
        b2.Up();
        // Dragging letter 1 by 4 moves the shift-picked letter by the same 4 and leaves letter 0
        // where it was.
        Drag(b2, one, one + new P(4, 0));
        Assert.Equal(4, s2.Offsets[1], 6);
        Assert.Equal(4, s2.Offsets[^2], 6);
        Assert.Equal(0, s2.Offsets[0]);
    }

    [AvaloniaFact]
    public void ColourSlidersSetTheirChannelFromX()
    {
        var (s, b, p) = Round<ColourPuzzle>(ChallengeKind.Colour);
        Drag(b, ColourLayout.ThumbCentre(Colour.Hue, p.Start.H), ColourLayout.ThumbCentre(Colour.Hue, p.Target.H));
        // The press lands 8 below the saturation thumb at 0.5; the channel still ends at the
        // target, because only the x position sets the value.
        Drag(b, ColourLayout.ThumbCentre(Colour.Saturation, 0.5) + new P(0, 8), ColourLayout.ThumbCentre(Colour.Saturation, p.Target.S));
        // A drag far to the left of the track clamps brightness to 0.
        Drag(b, ColourLayout.ThumbCentre(Colour.Brightness, p.Start.B), new P(-500, ColourLayout.Rows[Colour.Brightness]));
        Assert.Equal(0, s.Colour.B);
        Drag(b, ColourLayout.ThumbCentre(Colour.Brightness, 0), ColourLayout.ThumbCentre(Colour.Brightness, p.Target.B));
        Assert.Equal(p.Target.H, s.Colour.H, 6);
        Assert.Equal(p.Target.S, s.Colour.S, 6);
        Assert.Equal(100, s.Submit()!.Points);
    }

    [AvaloniaFact]
    public void SpotTapsTheTileUnderAClickAndThreeMissesEndAnUntimedRound()
    {
        var (s, b, p) = Round<SpotPuzzle>(ChallengeKind.Spot);
        var level = p.Levels[0];
        // Clicking level 0's odd tile counts one find and moves on to level 1.
        b.Click(SpotLayout.Position(level.OddIndex, level.Columns));
        Assert.Equal(1, s.SpotFound);

        level = p.Levels[1];
        // A point beside tile 0, half a tile plus half a gap to its right; a click there hits no
        // tile and is not counted as a miss.
        var gap = SpotLayout.Position(0, level.Columns) + new P(SpotLayout.Tile(level.Columns) / 2 + SpotLayout.Gap(level.Columns) / 2, 0);
        b.Click(gap);
        Assert.Equal(0, s.SpotMisses);
        // The tile after the odd one, wrapping around to tile 0 past the grid's last tile, so it
        // is always a wrong tile.
        var miss = SpotLayout.Position((level.OddIndex + 1) % (level.Columns * level.Columns), level.Columns);
        // Three misses end the untimed round, and the result's Detail keeps the one find.
        for (int i = 0; i < 3; i++) b.Click(miss);
        Assert.True(s.IsRevealed);
        Assert.Equal(1, s.Result!.Detail);
        // Once revealed, a click on the odd tile no longer counts.
        b.Click(SpotLayout.Position(level.OddIndex, level.Columns));
        Assert.Equal(1, s.SpotFound);
    }

    [AvaloniaFact]
    public void BezierHandlesAreDraggedOntoTheTarget()
    {
        var (s, b, p) = Round<BezierPuzzle>(ChallengeKind.Bezier);
        for (int i = 0; i < p.Target.Count; i++)
        {
            // Grips the handle off centre, so the drag has to keep the offset to land the handle
            // on its target; each drag also selects that handle.
            var grip = s.Handles[i] + new P(4, -3);
            Drag(b, grip, grip + (p.Target[i] - s.Handles[i]));
            Assert.Equal(i, s.Selected);
        }
        Assert.Equal(100, s.Submit()!.Points);
    }

    [AvaloniaFact]
    public void BezierIsDrawnWithThePenAndTheSwitchAndUndoWorkByClick()
    {
        var dir = TestApp.TempDir();
        var settings = new Settings(Path.Combine(dir, "settings.json"));
        var (s, b, p) = Round<BezierPuzzle>(ChallengeKind.Bezier, settings);
        var pen = new P(Board.Width - 20, Board.Height - 24);
        b.Down(pen, None);
        b.Up();
        // Tapping the pen switch turns drawing on and writes the setting, so a fresh Settings on
        // the same file reads it as true.
        b.Click(pen);
        Assert.True(s.BezierDrawing);
        Assert.True(new Settings(Path.Combine(dir, "settings.json")).BezierDraw);
        Assert.Empty(s.Pen);

        int n = p.Anchors.Count;
        for (int k = 0; k < n; k++)
        {
            var a = p.Anchors[k];
            // Every anchor but the last is pulled onto its out-handle target. The last one is
            // pulled to the mirror of its in-handle target about the anchor, which puts that
            // in-handle on its target.
            var pull = k < n - 1 ? p.Target[2 * k] : a + (a - p.Target[2 * k - 1]);
            Drag(b, a, pull);
        }
        // Inner anchors: set the in-handle; the smooth node swings the out-handle, which already lies on that line.
        for (int k = 1; k < n - 1; k++) Drag(b, s.Pen[k].InHandle, p.Target[2 * k - 1]);
        Assert.Equal(n, s.Pen.Count);
        // With the path left open, the drawn curve matches the target to within 0.01.
        Assert.True(p.Error(s.Pen, s.PenClosed) < 0.01);

        // Backspace while a new anchor's handle is being pulled: the undo ends the drag.
        var drawn = s.Pen.ToList();
        // A press on empty board near the top starts a new anchor; once the pointer moves, the pen
        // holds one more anchor.
        var stray = new P(Board.Width / 2, 8);
        b.Down(stray, None);
        b.Move(stray, stray + new P(30, 0), None);
        Assert.Equal(n + 1, s.Pen.Count);
        // An undo during the drag removes that anchor and ends the drag, so the later move and
        // release add nothing.
        s.UndoPen();
        b.Move(stray, stray + new P(60, 0), None);
        b.Up();
        Assert.Equal(drawn, s.Pen);
        // A full drag in the same place adds the anchor again.
        Drag(b, stray, stray + new P(30, 0));
        Assert.Equal(n + 1, s.Pen.Count);
        var undo = new P(Board.Width - 12 - 160 - 8 - 38, Board.Height - 24);
        b.Down(undo, None);
        b.Up();
        // A tap on the undo button removes the anchor, just as UndoPen does.
        b.Click(undo);
        Assert.Equal(n, s.Pen.Count);
        // A drag from the first anchor back onto itself closes the path.
        Drag(b, s.Pen[0].Point, s.Pen[0].Point);
        Assert.True(s.PenClosed);
        // Undo first reopens the closed path; the open path is then scored at 100.
        s.UndoPen();
        Assert.False(s.PenClosed);
        Assert.Equal(100, s.Submit()!.Points);
    }
}
