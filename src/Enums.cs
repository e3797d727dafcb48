/// <summary>
/// Six enums for difficulty, element and gemstone grading, each member numbered implicitly from
/// zero.
/// </summary>
public enum IXRATORDifficulty
{
    Free,
    Easy,
    Medium,
    Legendary
}

public enum IXRATORElement
{
    Fire,
    Ice,
    Wind,
    Earth,
    Thunder,
    Water,
    Light,
    Darkness
}

public enum IXRATORGemstoneCarat
{
    VerySmall,
    Small,
    Medium,
    Big,
    VeryBig
}

public enum IXRATORGemstoneClarity
{
    I,
    SI,
    VSI,
    VVSI,
    FL
}

public enum IXRATORGemstoneCut
{
    Poor,
    Fair,
    Good,
    VeryGood,
    Excellent
}

public enum IXRATORGemstoneShape
{
    Round,
    Princess,
    Trillon
}
