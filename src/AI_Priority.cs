/// <summary>
/// Eight priority states with explicit values, from Idle at 0 to None at 7.
/// </summary>
public enum AI_Priority
{
    Idle           = 0,
    Searching      = 1,
    Attacking      = 2,
    Defending      = 3,
    Permanent      = 4,
    AlwaysActive   = 5,
    AlwaysInactive = 6,
    None           = 7,
}
