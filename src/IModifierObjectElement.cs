/// <summary>
/// A modifier that can be active on a map; its description is shown in the list of active modifiers.
/// </summary>
public interface IModifierObjectElement
{
    string Description { get; }
}
