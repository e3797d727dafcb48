/// <summary>
/// Item category. None comes first, so an item with default fields (the null object) has no category.
/// </summary>
public enum ItemType
{
    None,
    Gemstone
}
