/*
 * Names eight challenge kinds, with implicit values 0 to 7 in listed order.
 */
namespace Eye.Core;

public enum ChallengeKind
{
    Centre,

    Bisect,

    Spacing,

    Kern,

    Colour,

    Spot,

    Bezier,

    Angle,
}
