namespace Eye.Core;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Kerning a whole word: the first and last letters stay put, and the
/// <c>Word.Length - 2</c> letters between them are movable.
/// </summary>
public sealed class KernPuzzle : Puzzle
{
    public override ChallengeKind Kind => ChallengeKind.Kern;
    public readonly string Word, FontName, FontDisplayName;
    public readonly double FontSize, OriginX, Baseline;
    public readonly List<KernLetter> Letters;
    public readonly R InkBounds;

    // Whole words rather than two-letter pairs, so the proportions are the
    // font's own — "TAWNY" has a T that fits under the A, and "Lyrical" two L's.
    public static readonly string[] Words =
    {
        "WAVY", "TRAVEL", "LAYOUT", "VOYAGE", "AVENUE", "LOYALTY", "FALCON", "TAWNY",
        "AVATAR", "PYRAMID", "KAYAK", "OASIS", "TAXI", "VELVET", "ATLAS", "LYNX",
        "Wavy", "Today", "Yacht", "Tower", "Victory", "Avenue", "Typeface",
        "Kerning", "Lyrical", "Pavilion", "Folklore", "Waltz", "Harbour",
        "Lantern", "Oyster", "Gravity", "Value", "Vortex", "Fjord", "Rhythm",
        "Quartz", "Jockey", "Tattoo", "Avocado", "Yellow", "Twist", "Vowel",
        "Award", "Effort", "Kayak", "Wolf", "Typo", "coffee", "wavy",
        "lavender", "typography", "rhythm", "jetty", "voyage", "everyday",
    };

    public IEnumerable<int> Movable => Enumerable.Range(1, Letters.Count - 2);
    public bool IsMovable(int i) => i >= 1 && i <= Letters.Count - 2;

    public double Error(IReadOnlyList<double> offsets)
    {
        var m = Movable.Select(i => Math.Abs(offsets[i])).ToList();
        // Every listed word and the "TYPE" fallback have at least four letters, so at least two
        // letters are movable and the mean never divides by zero.
        return m.Sum() / m.Count;
    }

    // The first letter is the pen and the last the end of the line:
    // neither moves, and neither counts towards the error.
    public readonly List<double> Start;

    public KernPuzzle(SeededGenerator rng, IKernFonts fonts)
    {
        const double pixelBudget = 60000;
        const double cap = 150;
        (string Word, string FontName, KernLayout Layout, double Size)? chosen = null;
        for (int attempt = 0; attempt < 40; ++attempt)
        {
            string word = rng.Pick(Words);
            string fontName = rng.Pick(fonts.Faces);
            var unit = fonts.Layout(word, fontName, 100);
            // Offsets and Movable index letters by position, so the layout must give one entry per
            // character, and a zero width would break the division below.
            if (unit is null || unit.Letters.Count != word.Length || unit.Width <= 0) continue;
            // Scales the size-100 width to about 600 units: a width of 800 gives size 75, while a
            // width of 300 gives 200 and is capped at 150.
            double fitted = Math.Min(cap, pixelBudget / unit.Width);
            var layout = fonts.Layout(word, fontName, fitted);
            if (layout is null || layout.Letters.Count != word.Length) continue;
            chosen = (word, fontName, layout, fitted);
            break;
        }
        // After 40 rejected draws this falls back to "TYPE" in the first face at 150, which needs
        // a non-empty Faces list.
        var (Word, FontName, letters, FontSize) = chosen
            ?? ("TYPE", fonts.Faces[0], fonts.Layout("TYPE", fonts.Faces[0], 150)!, 150d);

        R? inkBounds = null;
        foreach (var l in letters.Letters)
        {
            // Bounds are relative to each letter, so they are shifted by its X before the union.
            var h = l.Bounds.Offset(l.X, 0);
            inkBounds = inkBounds is R u ? u.Union(h) : h;
        }

        // no letter may sit more than five percent of the size left of its
        // neighbour's offset, and the one before the last may not sit more
        // than that to the right
        double size = FontSize, max = 0.05 * size;
        var start = Enumerable.Repeat(0d, letters.Letters.Count).ToList();
        int last = start.Count - 1;
        for (int i = 1; i < last; ++i)
        {
            double s = 0;
            for (int attempt = 0; attempt < 24; ++attempt)
            {
                s = rng.Sign() * rng.Double(0.03, 0.075) * size;
                // The sign controls the direction; the magnitude decides how
                // closely the gaps have to be resolved.
                bool towardsPrevious = start[i - 1] - s > max;
                bool lastNeedsRoom = i == last - 1 && s > max;
                if (!towardsPrevious && !lastNeedsRoom) break;
                // If all 24 draws are rejected, this clamped value stands; it is at most max, so
                // it meets both rules.
                s = Math.Min(start[i - 1], max);
            }
            start[i] = s;
        }

        this.Word = Word;
        this.FontName = FontName;
        FontDisplayName = letters.DisplayName;
        this.FontSize = size;
        Letters = letters.Letters;
        OriginX = (Board.Width - letters.Width) / 2;

        InkBounds = inkBounds ?? new R(0, -size, size, size);
        // Puts the vertical middle of the ink at the board's middle.
        Baseline = Board.Height / 2 - InkBounds.MidY;
        Start = start;
    }
}

public sealed record KernLetter(object Outline, double X, R Bounds);

public sealed record KernLayout(List<KernLetter> Letters, double Width, string DisplayName);
