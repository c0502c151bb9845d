// SplitMix64, so the same seed always gives the same sequence.
namespace Eye.Core;

public sealed class SeededGenerator(ulong seed)
{
    private ulong _state = seed;

    public SeededGenerator(string text) : this(Fnv1a(text)) { }

    /// 64-bit FNV-1a over the UTF-8 bytes, so a string seed becomes a number.
    public static ulong Fnv1a(string text)
    {
        ulong hash = 0xCBF29CE484222325;
        foreach (var b in System.Text.Encoding.UTF8.GetBytes(text))
        {
            hash ^= b;
            hash *= 0x100000001B3;
        }
        return hash;
    }

    public ulong Next()
    {
        _state += 0x9E3779B97F4A7C15;
        var z = _state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
        return z ^ (z >> 31);
    }

    /// Uniform [0, bound), by multiply-and-reject, so there is no modulo bias.
    public ulong Next(ulong bound)
    {
        var x = Math.BigMul(Next(), bound, out var lo);
        if (lo < bound)
        {
            // This is 2^64 mod bound. Only low words below it are redrawn, so each result covers
            // the same number of 64-bit inputs.
            var t = (ulong)(-(long)bound) % bound;
            while (lo < t)
            {
                x = Math.BigMul(Next(), bound, out lo);
            }
        }
        return x;
    }

    public double Double(double lo, double hi)
    {
        var r = Next((1UL << 53) + 1);            // 0 ..= 2^53, so hi itself can come out
        return r == (1UL << 53) ? hi : (hi - lo) * (r / (double)(1UL << 53)) + lo;
    }

    /// <summary>
    /// Both bounds are inclusive: Int(2, 4) gives 2, 3 or 4.
    /// </summary>
    public int Int(int lo, int hi) => lo + (int)Next((ulong)(hi - lo + 1));

    public bool Bool() => (Next() >> 17 & 1) == 0;

    /// <summary>
    /// Only ever +1 or −1, never 0.
    /// </summary>
    public double Sign() => (Bool() ? 1 : 0) * 2 - 1;

    /// <summary>
    /// Each pick takes one Int draw. Repeating an item weights it, as BisectPuzzle does with
    /// Straight.
    /// </summary>
    public T Pick<T>(params IReadOnlyList<T> items) => items[Int(0, items.Count - 1)];
}
