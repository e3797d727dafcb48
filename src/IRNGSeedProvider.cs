/// <summary>
/// Exposes a single method that returns a 64-bit unsigned seed.
/// </summary>
public interface IRNGSeedProvider
{
    ulong GetSeed();
}
