using Eye.Core;

namespace Eye.App;

/// <summary>
/// Where the spot exercise's targets sit, and which one a click lands on.
/// </summary>
/// <remarks>
/// The renderer draws a tile where a target is, and a click's target is read back through
/// here, so the two cannot disagree about where a tile is. The arithmetic is small and it
/// earns its own place precisely because it must be identical in both.
/// </remarks>
public static class SpotLayout
{
    /// <summary>The grid is the same size at every level; the tiles and their spacing shrink.</summary>
    public const double Grid = 330;
    public static readonly P Centre = new(360, 248);

    /// <summary>
    /// Example: 4 columns give 8 px gaps and 76.5 px tiles, 6 give 6 px and 50 px, and 8 give 5 px
    /// and about 36.9 px.
    /// </summary>
    public static double Gap(int cols) => cols <= 4 ? 8 : cols <= 6 ? 6 : 5;
    public static double Tile(int cols) => (Grid - Gap(cols) * (cols - 1)) / cols;

    public static P Position(int i, int cols)
    {
        var tile = Tile(cols);
        var pitch = tile + Gap(cols);
        // Returns a tile's centre, with i running row by row; the grid's top-left corner is at
        // (195, 83).
        return new P(Centre.X - Grid / 2 + (i % cols) * pitch + tile / 2,
                     Centre.Y - Grid / 2 + (i / cols) * pitch + tile / 2);
    }

    /// <summary>
    /// The target under a point, or <see langword="null"/> if there is none.
    /// </summary>
    /// <remarks>
    /// Only the tile the point is inside counts: a click in the gap between tiles, or
    /// outside the grid, lands on nothing.
    /// </remarks>
    public static int? Index(P at, int cols)
    {
        var tile = Tile(cols);
        // Assumes a square grid of cols × cols targets. A point exactly on a tile's edge counts as
        // inside it.
        for (var i = 0; i < cols * cols; i++)
        {
            var p = Position(i, cols);
            if (Math.Abs(at.X - p.X) <= tile / 2 && Math.Abs(at.Y - p.Y) <= tile / 2) return i;
        }
        return null;
    }
}
