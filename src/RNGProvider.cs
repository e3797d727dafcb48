/// <summary>
/// Turns a seed provider and a start value provider into a random table and the position to read it from.
/// </summary>
public static class RNGProvider
{
    public static void GetRNGCredentials(IRNGSeedProvider seed, IRNGStartValueProvider startValue, out RNG rng, out int start)
    {
        rng = new RNG(seed.GetSeed());
        start = startValue.RNGStartValue;
    }
}
