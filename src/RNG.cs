/// <summary>
/// Random numbers as a table over one seed: the same seed and position always give the same number, whatever was
/// drawn before.
/// </summary>
public class RNG
{
    private readonly ulong seed;

    public RNG(ulong seed)
    {
        this.seed = seed;
    }

    /// <summary>
    /// The number at position start, from min (inclusive) to max (exclusive).
    /// </summary>
    public int Range(int start, int min, int max)
    {
        return min + (int)(Value(start) % (ulong)((long)max - min));
    }

    // SplitMix64 of the seed advanced to the position.
    private ulong Value(int position)
    {
        ulong z = seed + (ulong)(uint)position * 0x9E3779B97F4A7C15UL;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }
}
