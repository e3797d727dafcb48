/// <summary>
/// A modifier of the level elements: registered with the ModifierEngine for a difficulty, and applied to the
/// elements of the maps it is active on.
/// </summary>
public interface IModifierLevelElement : IModifierObjectElement
{
    void Initialize(int difficulty);

    void ApplyLevelModifier(ProceduralLevelGenerator generator, IProceduralLevelElement[] levelElements);
}
