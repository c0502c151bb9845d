namespace Eye.Core;

/// Centre: drag a piece to the centre of a frame.
public sealed class CentrePuzzle : Puzzle
{
    public static readonly PieceShape[] FrameShapes =
    [
        PieceShape.Rectangle, PieceShape.Rounded, PieceShape.Circle, PieceShape.Pill,
        PieceShape.Triangle, PieceShape.TriangleDown, PieceShape.Diamond, PieceShape.Hexagon,
        PieceShape.Pentagon, PieceShape.Octagon, PieceShape.Plus,
    ];

    public static readonly PieceShape[] PieceShapes =
    [
        PieceShape.Circle, PieceShape.Rounded, PieceShape.Rectangle,
        PieceShape.Diamond, PieceShape.Hexagon, PieceShape.Star, PieceShape.Plus,
        PieceShape.Pentagon, PieceShape.Octagon,
    ];

    public readonly R Frame;
    public readonly PieceShape FrameShape;
    public readonly PieceShape PieceShape;
    public readonly double Radius;
    public readonly bool Filled;
    public readonly P Start;

    public override ChallengeKind Kind => ChallengeKind.Centre;

    /// Where the piece belongs: the frame shape's centre.
    public P Target => FrameShape.Centre(Frame);

    /// <summary>
    /// Straight-line distance in board pixels.
    /// </summary>
    public double Error(P point) => P.Hypot(point.X - Target.X, point.Y - Target.Y);

    public CentrePuzzle(SeededGenerator rng)
    {
        // Every value comes from rng in a fixed order, so reordering these draws changes the
        // puzzle for every seed. The position ranges keep the frame inside the board margin.
        var w = rng.Double(260d, 600d);
        var h = rng.Double(160d, 360d);
        var x = rng.Double(Board.Margin, Board.Width - Board.Margin - w);
        var y = rng.Double(Board.Margin, Board.Height - Board.Margin - h);
        Frame = new R(x, y, w, h);
        var shape = rng.Pick(FrameShapes);
        FrameShape = shape;
        PieceShape = rng.Pick(PieceShapes);
        Radius = rng.Double(10d, 30d);
        Filled = rng.Bool();

        var centre = shape.Centre(Frame);
        // Fallback: 40 px to the right of the centre. A drawn start must be at least 40 px
        // away and stay inside the shape when pushed out from the centre by 1/0.7.
        var start = new P(centre.X + 40, centre.Y);
        // Candidates come from the frame's bounding box. Scaling by 1/0.7 keeps the start within
        // the inner 70% of the shape along its ray from the centre. For example, a point 50 px
        // right of centre is tested at about 71 px.
        for (var attempt = 0; attempt < 400; attempt++)
        {
            var px = rng.Double(Frame.MinX, Frame.MaxX);
            var py = rng.Double(Frame.MinY, Frame.MaxY);
            var candidate = new P(px, py);
            var q = new P(centre.X + (candidate.X - centre.X) / 0.7, centre.Y + (candidate.Y - centre.Y) / 0.7);
            if (P.Hypot(candidate.X - centre.X, candidate.Y - centre.Y) >= 40 && shape.Contains(q, Frame))
            {
                start = candidate;
                break;
            }
        }
        Start = start;
    }
}
