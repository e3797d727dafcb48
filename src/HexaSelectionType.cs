/// <summary>
/// Two selection shapes, with Hexagon as 0 and Triangle as 1.
/// </summary>
public enum HexaSelectionType 
{
    Hexagon,
    Triangle,
}
