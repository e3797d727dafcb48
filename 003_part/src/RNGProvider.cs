/// <summary>
/// Turns a seed provider and a start value provider into a random table and the position to read it from.
/// </summary>
public static class RNGProvider
{
    /// <summary>
    /// A missing provider counts as seed 0 or start 0.
    /// </summary>
    public static void GetRNGCredentials(IRNGSeedProvider seed, IRNGStartValueProvider startValue, out RNG rng, out int start)
    {
        rng = new RNG(seed != null ? seed.GetSeed() : 0);
        start = startValue != null ? startValue.RNGStartValue : 0;
    }
}
