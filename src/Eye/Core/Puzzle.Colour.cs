/*
 * Converts hue, saturation and brightness colours to RGB bytes, hex strings and CIE Lab, and
 * measures how different two colours look with the CIEDE2000 formula. ColourPuzzle picks a random
 * target, draws start colours until one differs from it by more than 15, and scores each guess
 * with that same measure. Both the puzzle's scoring and its start check go through DeltaE, which
 * runs each colour through ToLab and then DeltaE2000.
 */
using System;

namespace Eye.Core;

public readonly record struct HSB(double H, double S, double B);
public readonly record struct Lab(double L, double A, double B);

/// <summary>Conversions and colour difference.</summary>
public static class ColourMath
{
    public static (double R, double G, double B) Rgb(HSB c)
    {
        // Hue wraps into 0–1 before being split into six sectors; for example H=1.25 gives h=1.5,
        // so sector i=1 with f=0.5.
        double h = (c.H - Math.Floor(c.H)) * 6;
        int i = (int)h % 6;
        double f = h - Math.Floor(h);
        double p = c.B * (1 - c.S);
        double q = c.B * (1 - c.S * f);
        double t = c.B * (1 - c.S * (1 - f));
        return i switch
        {
            0 => (c.B, t, p),
            1 => (q, c.B, p),
            2 => (p, c.B, t),
            3 => (p, q, c.B),
            4 => (t, p, c.B),
            _ => (c.B, p, q),
        };
    }

    public static (byte R, byte G, byte B) Bytes(HSB c)
    {
        var (r, g, b) = Rgb(c);
        // Each channel is clamped to 0–1 before scaling, so an out-of-range value gives 0 or 255
        // rather than wrapping in the byte cast.
        byte B(double v) => (byte)Num.RoundInt(Math.Min(1, Math.Max(0, v)) * 255);
        return (B(r), B(g), B(b));
    }

    public static string Hex(HSB c)
    {
        var (r, g, b) = Bytes(c);
        return $"#{r:X2}{g:X2}{b:X2}";
    }

    /// <summary>To CIE Lab from sRGB.</summary>
    public static Lab ToLab(HSB c)
    {
        // Removes the sRGB transfer curve: a linear piece up to 0.04045 and a 2.4 power above it.
        double Lin(double v) => v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        var (r, g, b) = Rgb(c);
        double R = Lin(r), G = Lin(g), B = Lin(b);
        // sRGB (D65) to XYZ, then to CIE Lab with the D65 white point.
        double X = 0.4124564 * R + 0.3575761 * G + 0.1804375 * B;
        double Y = 0.2126729 * R + 0.7151522 * G + 0.0721750 * B;
        double Z = 0.0193339 * R + 0.1191920 * G + 0.9503041 * B;
        // The standard Lab cube root, with its linear piece below the 216/24389 threshold so very
        // dark values do not take the steep cube-root slope.
        double F(double t) => t > 216.0 / 24389.0 ? Math.Cbrt(t) : t / 0.12841854934601665 + 0.13793103448275862;
        double x = F(X / 0.95047), y = F(Y / 1.00000), z = F(Z / 1.08883);
        return new Lab(116 * y - 16, 500 * (x - y), 200 * (y - z));
    }

    /// <summary>CIEDE2000</summary>
    public static double DeltaE2000(Lab x, Lab y)
    {
        double Rad(double dh) => dh * Math.PI / 180;
        double Deg(double dg) => dg * 180 / Math.PI;
        double Hue(double dx, double dy)
        {
            if (dy == 0 && dx == 0) return 0;
            // Callers pass (b, a'), so this is atan2(b, a') in degrees, moved into 0–360.
            double da = Deg(Math.Atan2(dx, dy));
            return da < 0 ? da + 360 : da;
        }

        double C1 = P.Hypot(x.A, x.B), C2 = P.Hypot(y.A, y.B);
        double Cb = (C1 + C2) / 2;
        // G stretches the a axis for low-chroma pairs; at Cb=25 it is 0.5·(1−√0.5), about 0.146.
        double G = 0.5 * (1 - Math.Sqrt(Math.Pow(Cb, 7) / (Math.Pow(Cb, 7) + Math.Pow(25, 7))));
        double a1 = (1 + G) * x.A, a2 = (1 + G) * y.A;
        double c1 = P.Hypot(a1, x.B), c2 = P.Hypot(a2, y.B);
        double h1 = Hue(x.B, a1), h2 = Hue(y.B, a2);
        double dL = y.L - x.L, dC = c2 - c1;
        double dh = 0;
        // If either chroma is zero the hue is undefined, so the hue difference stays 0.
        if (c1 * c2 != 0)
        {
            dh = h2 - h1;
            // Takes the short way round the circle: h1=350 and h2=10 give −340, which becomes 20.
            if (dh > 180) dh -= 360; else if (dh < -180) dh += 360;
        }
        double dH = 2 * Math.Sqrt(c1 * c2) * Math.Sin(Rad(dh / 2));
        double Lb = (x.L + y.L) / 2, Cd = (c1 + c2) / 2;
        double Hd = h1 + h2;
        if (c1 * c2 != 0)
        {
            // Mean hue around the circle: 350 and 10 differ by more than 180 and sum to 360, so
            // Hd=(360−360)/2=0.
            if (Math.Abs(h1 - h2) <= 180) Hd = (h1 + h2) / 2;
            else Hd = h1 + h2 < 360 ? (h1 + h2 + 360) / 2 : (h1 + h2 - 360) / 2;
        }
        double T = 1 - 0.17 * Math.Cos(Rad(Hd - 30)) + 0.24 * Math.Cos(Rad(2 * Hd))
                   + 0.32 * Math.Cos(Rad(3 * Hd + 6)) - 0.20 * Math.Cos(Rad(4 * Hd - 63));
        double dT = 30 * Math.Exp(-Math.Pow((Hd - 275) / 25, 2));
        double Rc = 2 * Math.Sqrt(Math.Pow(Cd, 7) / (Math.Pow(Cd, 7) + Math.Pow(25, 7)));
        double Sl = 1 + 0.015 * Math.Pow(Lb - 50, 2) / Math.Sqrt(20 + Math.Pow(Lb - 50, 2));
        double Sc = 1 + 0.045 * Cd, Sh = 1 + 0.015 * Cd * T;
        // Rotation term that couples chroma and hue differences, strongest where dT peaks near a
        // mean hue of 275°.
        double Rt = -Math.Sin(Rad(2 * dT)) * Rc;
        double pl = dL / Sl, pc = dC / Sc, ph = dH / Sh;
        return Math.Sqrt(pl * pl + pc * pc + ph * ph + Rt * pc * ph);
    }

    public static double DeltaE(HSB x, HSB y) => DeltaE2000(ToLab(x), ToLab(y));
}

/// <summary>Match a colour by eye: the swatch changes, the target doesn't.</summary>
public sealed class ColourPuzzle : Puzzle
{
    public override ChallengeKind Kind => ChallengeKind.Colour;

    public readonly HSB Target;
    public readonly HSB Start;
    public readonly PieceShape Swatch;

    public double Error(HSB c) => ColourMath.DeltaE(Target, c);

    public ColourPuzzle(SeededGenerator rng)
    {
        double hue = rng.Double(0, 1);
        double sat = rng.Double(0.3, 0.9);
        double bri = rng.Double(0.4, 0.95);
        var target = new HSB(hue, sat, bri);

        // Start where the player can still see it differently — not where
        // they might already be.
        HSB start = target;
        // At most 64 draws, each shifting the hue 0.08–0.25 of a turn either way; if none passes
        // the threshold, the last draw is used anyway.
        for (int tries = 0; tries < 64; tries++)
        {
            double sgn = rng.Sign();
            double h = target.H + sgn * rng.Double(0.08, 0.25);
            // Wraps the shifted hue back into 0–1.
            h -= Math.Floor(h);
            double s = rng.Double(0.15, 1);
            double b = rng.Double(0.3, 1);
            start = new HSB(h, s, b);
            if (ColourMath.DeltaE(target, start) > 15) break;
        }

        Target = target;
        Start = start;
        Swatch = rng.Pick(PieceShape.Rounded, PieceShape.Circle, PieceShape.Pill, PieceShape.Hexagon,
                          PieceShape.Diamond, PieceShape.Octagon, PieceShape.Pentagon, PieceShape.Star);
    }
}
