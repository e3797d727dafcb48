/// <summary>
/// Fifteen element kinds with implicit values, from None at 0 to Chaos at 14.
/// </summary>
public enum ElementType
{
    None,
    Physical,

    Fire,
    Light,

    Lightning,
    Dark,

    Life,
    Poison,

    Acid,
    Water,

    Ice,
    Earth,

    Wind,
    Divine,

    Chaos
}
