/// <summary>
/// Something that can be given an owner, such as the objects a spawn point creates.
/// </summary>
public interface IOwnable
{
    GameobjectData Owner { get; set; }
}
