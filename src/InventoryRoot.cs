using UnityEngine;

/// <summary>
/// Root of an inventory UI. Its layer is the layer item previews are rendered on, and ItemDragSlot holds the item
/// being dragged above all slots.
/// </summary>
public class InventoryRoot : MonoBehaviour
{
    public Transform ItemDragSlot;
}
