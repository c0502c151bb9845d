using System.Collections.Generic;

namespace Eye.Core;

/// <summary>Supplies fonts and layouts for kerning pieces.</summary>
public interface IKernFonts
{
    /// <summary>The available font faces.</summary>
    IReadOnlyList<string> Faces { get; }

    /// <summary>
    /// Lays out the word in the named face at the given size.
    /// </summary>
    KernLayout Layout(string word, string face, double size);
}
