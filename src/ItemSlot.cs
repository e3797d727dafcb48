using UnityEngine;

/// <summary>
/// Shows one item in the world: setting Item attaches its model (or icon) under this transform.
/// </summary>
public class ItemSlot : MonoBehaviour
{
    private BasicItem item;

    /// <summary>
    /// Never returns null: an unset or destroyed item is the null object, which clears the attachment.
    /// </summary>
    public BasicItem Item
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
            Item.AttachModel(transform);
        }
    }
}
