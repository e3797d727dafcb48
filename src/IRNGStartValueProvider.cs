/// <summary>
/// Exposes one integer start value for an RNG that can be read and written.
/// </summary>
public interface IRNGStartValueProvider
{
    int RNGStartValue { set; get; }
}
