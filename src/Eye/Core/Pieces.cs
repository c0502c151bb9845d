/*
 * Names twelve piece shapes, with implicit values 0 to 11 in listed order.
 */
namespace Eye.Core;

public enum PieceShape
{
    Rectangle,
    Rounded,
    Circle,
    Pill,
    Triangle,
    TriangleDown,
    Diamond,
    Hexagon,
    Star,
    Plus,
    Pentagon,
    Octagon
}
