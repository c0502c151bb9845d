using Eye.Core;

namespace Eye.App;

/// <summary>
/// The thing that plays a challenge on its own: needs no input, and leaves the
/// board in the state it would reach played well, so a score page still has
/// work to show for it.
/// </summary>
public sealed class DemoDriver
{
    public readonly Session Session;
    public readonly BoardView Board;

    /// <summary>Where the demonstration cursor is.</summary>
    public P Cursor;

    /// <summary>Whether the demonstration cursor is pressing, painted as pressed.</summary>
    public bool Pressed;

    /// <summary>The score the demonstrated session earned, once shown.</summary>
    public int? ShownPoints;

    /// <summary>When <see cref="ShownPoints"/> appeared, for the score's rise.</summary>
    public double ShownAt;

    const double Lead = 0.7, Travel = 0.5, Settle = 0.5, Hold = 2.6;

    double _began;
    List<Move> _moves = [];
    P?[] _from = [], _to = [];
    bool[] _finished = [];
    bool _submitted;

    static readonly P Rest = new(640, 380);

    public DemoDriver(ChallengeKind kind, Settings settings)
    {
        Session = Session.Demo(kind, settings);
        Board = new BoardView(Session);
        Cursor = Rest;
        Reset(Clock.Now);
    }

    /// <summary>
    /// Back to the start of the script: a fresh puzzle, none of it grabbed, and
    /// the clock rewound. Returns the score to nothing.
    /// </summary>
    void Reset(double at)
    {
        Session.Restart();
        _moves = Script(Session);
        _from = new P?[_moves.Count];
        _to = new P?[_moves.Count];
        _finished = new bool[_moves.Count];
        _submitted = false;
        ShownPoints = null;
        Pressed = false;
        _began = at;
    }

    /// <summary>
    /// Advance the demonstration to time <paramref name="at"/>. The cursor goes
    /// with the drag the whole time, so what is shown is real input: the score
    /// that comes up is the one the player would have got.
    /// </summary>
    public void Tick(double at)
    {
        // Timeline per pass: Lead, then travel plus drag for each move, then Settle, then Hold.
        // With one 0.95 move, the drag ends at 2.15 after the start, the submit comes at 2.65 and
        // the reset at 5.25.
        var t = at - _began - Lead;
        if (t < 0) return;

        for (var i = 0; i < _moves.Count; i++)
        {
            // Filled once per pass, the first time this move is reached, so the travel starts
            // wherever the previous drag left the cursor. Grab runs then too, so its side effects
            // (picking, reading the current level) happen at that moment.
            _from[i] ??= Cursor;
            _to[i] ??= _moves[i].Grab();

            if (t < Travel)
            {
                // Travel to where the next drag begins.
                Pressed = false;
                Cursor = P.Lerp(_from[i]!.Value, _to[i]!.Value, Ui.Ease(t / Travel));
                return;
            }
            t -= Travel;

            if (t < _moves[i].Duration)
            {
                // Held: now drag it somewhere the check will accept.
                Pressed = true;
                Cursor = _moves[i].Apply(Ui.Ease(t / _moves[i].Duration));
                return;
            }
            t -= _moves[i].Duration;

            // Later ticks walk past finished moves again, so the final position and End must
            // happen only once per pass.
            if (!_finished[i])
            {
                _finished[i] = true;
                // A tick can jump past the drag's end without k reaching 1, so land exactly on the
                // target here.
                Cursor = _moves[i].Apply(1);
                _moves[i].End?.Invoke();
            }
        }

        Pressed = false;
        if (t < Settle) return;
        t -= Settle;

        if (!_submitted)
        {
            _submitted = true;
            // Submit may give null, which leaves ShownPoints null.
            ShownPoints = Session.Submit()?.Points;
            ShownAt = at;
        }
        if (t < Hold) return;
        Reset(at);
    }

    /// <summary>
    /// What a good play of this challenge looks like, as a sequence of drags the
    /// cursor can make, each one makeable from wherever the last left off.
    /// </summary>
    static List<Move> Script(Session s) => s.Puzzle switch
    {
        CentrePuzzle p => [new(0.95, () => p.Start, k => s.Point = P.Lerp(p.Start, p.Target, k))],
        BisectPuzzle p => [new(0.95, () => p.PointAt(p.StartT), k => p.PointAt(s.T = p.StartT + (0.5 - p.StartT) * k))],
        SpacingPuzzle p => [.. p.Movable.Select(i => new Move(0.75,
            () => { s.Picked = [i]; return Frame(p, i, p.Start[i]); },
            k => Frame(p, i, s.Edges[i] = p.Start[i] + (p.Ideal[i] - p.Start[i]) * k)))],
        KernPuzzle p => [.. p.Movable.Select(i => {
            var y = p.Baseline + p.InkBounds.MidY;
            double BoxX(double offset) => p.OriginX + p.Letters[i].X + offset + p.Letters[i].Bounds.MidX;
            return new Move(0.6,
                () => { s.Picked = [i]; return new P(BoxX(p.Start[i]), y); },
                k => new P(BoxX(s.Offsets[i] = p.Start[i] * (1 - k)), y));
        })],
        ColourPuzzle p => [
            new(0.95,
                () => ColourLayout.ThumbCentre(Colour.Hue, p.Start.H),
                k => { var hue = p.Start.H + Math.IEEERemainder(p.Target.H - p.Start.H, 1) * k;
                       // The remainder is the signed shortest way round the hue circle, and the
                       // floor wraps the result back into [0, 1). For example, going from 0.9 to
                       // 0.1 gives 0.2, so at k=1 the hue is 1.1, which wraps to 0.1.
                       hue -= Math.Floor(hue);
                       s.Colour = s.Colour with { H = hue };
                       return ColourLayout.ThumbCentre(Colour.Hue, hue); }),
            new(0.95,
                () => ColourLayout.ThumbCentre(Colour.Saturation, p.Start.S),
                k => { s.Colour = s.Colour with { S = p.Start.S + (p.Target.S - p.Start.S) * k };
                       return ColourLayout.ThumbCentre(Colour.Saturation, s.Colour.S); }),
            new(0.95,
                () => ColourLayout.ThumbCentre(Colour.Brightness, p.Start.B),
                k => { s.Colour = s.Colour with { B = p.Start.B + (p.Target.B - p.Start.B) * k };
                       return ColourLayout.ThumbCentre(Colour.Brightness, s.Colour.B); })],
        SpotPuzzle p => [.. Enumerable.Range(0, 4).Select(_ => {
            var box = new Box();
            return new Move(0.16,
                () => { var lvl = p.Levels[s.SpotLevel]; box.Tile = lvl.OddIndex;
                        return box.Point = SpotLayout.Position(lvl.OddIndex, lvl.Columns); },
                _ => box.Point,
                () => s.SpotTap(box.Tile));
        })],
        BezierPuzzle p => [
            .. Enumerable.Range(0, p.Target.Count).Select(i => {
                var box = new Box();
                return new Move(0.75,
                    () => { box.Point = s.Handles[i]; return box.Point; },
                    k => { var to = P.Lerp(box.Point, p.Target[i], k);
                           s.Handles = p.Moving(i, to, s.Handles);
                           return to; });
            })],
        _ => [],
    };

    static P Frame(SpacingPuzzle p, int i, double edge)
    {
        var frame = p.FrameOf(i, edge);
        return new P(frame.MidX, frame.MidY);
    }

    /// <summary>
    /// A mutable holder, shared by one move's closures.
    /// </summary>
    sealed class Box { public P Point; public int Tile; }
    sealed record Move(double Duration, Func<P> Grab, Func<double, P> Apply, Action? End = null);
}
