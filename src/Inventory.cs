using UnityEngine;

/// <summary>
/// A grid of InventorySlots: every child of SlotCollection is one slot.
/// </summary>
public class Inventory : MonoBehaviour
{
    public Transform SlotCollection;

    public InventorySlot GetSlot(int index)
    {
        return SlotCollection.GetChild(index).GetComponent<InventorySlot>();
    }

    /// <summary>
    /// Puts the item into the first empty slot from startIndex on. Returns false when every one of them is taken.
    /// </summary>
    public bool AddItem(BasicItem item, int startIndex)
    {
        for (int i = startIndex; i < SlotCollection.childCount; i++)
        {
            if (GetSlot(i).setItem(item))
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveAllItems()
    {
        for (int i = 0; i < SlotCollection.childCount; i++)
        {
            GetSlot(i).RemoveItem();
        }
    }
}
