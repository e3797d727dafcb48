/// <summary>
/// Five health bands with explicit values, from Ignore at 0 to NearDeath at 4.
/// </summary>
public enum AI_HPState
{
    Ignore    = 0,
    FullLife  = 1,
    HalfLife  = 2,
    LowLife   = 3,
    NearDeath = 4
}
