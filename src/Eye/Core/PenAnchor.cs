// The editor's node, as pure geometry: a point, its two handles, and whether the node
// is smooth (handles kept on opposite sides) or a corner.
namespace Eye.Core;

public readonly record struct PenAnchor(P Point, P InHandle, P OutHandle, bool Smooth)
{
    public PenAnchor(P point) : this(point, point, point, false) { }

    /// Dragging a node's own dot: reposition the whole node. Both handles move with it,
    /// the smooth flag is untouched.
    public PenAnchor Move(double dx, double dy) => new(
        new P(Point.X + dx, Point.Y + dy),
        new P(InHandle.X + dx, InHandle.Y + dy),
        new P(OutHandle.X + dx, OutHandle.Y + dy),
        Smooth
    );

    /// Click-drag away from the node: the handles go where they are pulled, reflected
    /// through the node, and the node becomes smooth.
    public PenAnchor Pull(P p) => this with
    {
        OutHandle = p,
        InHandle = new P(2 * Point.X - p.X, 2 * Point.Y - p.Y),
        Smooth = true,
    };

    /// Dragging one handle. While the node is smooth the other handle swings round to stay
    /// opposite, keeping its own length; on a corner (or when breaking, which makes the
    /// node a corner first) the other handle stays where it is.
    public PenAnchor SetHandle(bool @out, P p, bool breaking = false)
    {
        var a = this;
        // Breaking clears Smooth before the check below, so the other handle is left where it is.
        if (breaking) a = a with { Smooth = false };
        a = @out ? a with { OutHandle = p } : a with { InHandle = p };
        if (!a.Smooth) return a;
        var dx = p.X - Point.X;
        var dy = p.Y - Point.Y;
        var d = P.Hypot(dx, dy);
        // A handle dropped on or very near the node gives no direction to mirror, so the other
        // handle is kept as is.
        if (d <= 0.001) return a;
        var o = @out ? a.InHandle : a.OutHandle;
        // The other handle keeps its own length r and only turns. With the node at 0,0, p at 3,4
        // (d = 5) and r = 2, it ends at -1.2,-1.6.
        var r = P.Hypot(o.X - Point.X, o.Y - Point.Y);
        var other = new P(Point.X - dx / d * r, Point.Y - dy / d * r);
        return @out ? a with { InHandle = other } : a with { OutHandle = other };
    }

    /// Collapses both handles onto the node, leaving a corner.
    public PenAnchor Retract() => new(Point, Point, Point, false);

    /// Shift-drag: the direction from a to p snaps to the nearest 45°, the distance is kept.
    public static P Constrained(P p, P a)
    {
        var dx = p.X - a.X;
        var dy = p.Y - a.Y;
        var d = P.Hypot(dx, dy);
        var angle = Math.Atan2(dy, dx) / (Math.PI / 4);
        // The angle is counted in eighths of a turn. Rounding away from zero settles exact halfway
        // cases, e.g. 22.5° goes to 45°.
        var snapped = Math.Round(angle, MidpointRounding.AwayFromZero) * (Math.PI / 4);
        return new P(a.X + Math.Cos(snapped) * d, a.Y + Math.Sin(snapped) * d);
    }
}
