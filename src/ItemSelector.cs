/// <summary>
/// The item currently selected for building and the direction in degrees that a placed gemstone takes.
/// </summary>
public static class ItemSelector
{
    private static BasicItem item;

    /// <summary>
    /// Never returns null: nothing selected is the null object.
    /// </summary>
    public static BasicItem _ITEM
    {
        get
        {
            if (!item)
            {
                item = BasicItem.NullObject;
            }
            return item;
        }
        set
        {
            item = value;
        }
    }

    public static float DirectionGemstone;
}
