/*
 * Base component for inventory logic. At Start it subscribes to the right-click, double-click and
 * item-changed events of its InventorySlot children and forwards them to virtual hooks for
 * subclasses. On destroy it unsubscribes again.
 */
using UnityEngine;

public class SlotBehaviour : MonoBehaviour
{
    private void Start()
    {
        // Without the includeInactive flag, slots on objects that are inactive at Start are not
        // subscribed.
        InventorySlot[] slots = GetComponentsInChildren<InventorySlot>();

        for (int i = 0; i < slots.Length; i++)
        {
            //Register Events in slot
            slots[i]._onRightClick += SlotBehaviour__onRightClick;
            slots[i]._onDoubleClick += SlotBehaviour__onDoubleClick;
            slots[i]._onItemChanged += SlotBehaviour__onItemChanged;
        }
    }

    /// <summary>
    /// These private forwarders give one fixed delegate per event, so OnDestroy can remove exactly
    /// the handlers that were added.
    /// </summary>
    private void SlotBehaviour__onItemChanged(InventorySlot caller) { OnItemChanged(caller); }
    private void SlotBehaviour__onDoubleClick(InventorySlot caller) { OnDoubleClick(caller); }
    private void SlotBehaviour__onRightClick(InventorySlot caller) { OnRightClick(caller); }

    protected virtual void OnItemChanged(InventorySlot caller) { }
    protected virtual void OnRightClick(InventorySlot caller) { }
    protected virtual void OnDoubleClick(InventorySlot caller) { }

    void OnDestroy()
    {
        InventorySlot[] slots = GetComponentsInChildren<InventorySlot>();
        for (int i = 0; i < slots.Length; i++)
        {
            //Unregister Events from slot
            slots[i]._onRightClick -= SlotBehaviour__onRightClick;
            slots[i]._onDoubleClick -= SlotBehaviour__onDoubleClick;
            slots[i]._onItemChanged -= SlotBehaviour__onItemChanged;
        }
    }
}
