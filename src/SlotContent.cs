/*
 * Drag-and-drop content of an inventory slot; assigning ITEM redraws it with AttachModelOnGui. A
 * left-button drag of a valid item moves this object under the InventoryRoot's drag slot, stops it
 * blocking raycasts and empties the starting slot. While dragging it follows the pointer. Ending
 * the drag puts the item back into the starting slot and destroys this object. The static
 * ItemBeingDragged lets only one drag run at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SlotContent : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public BasicItem item;
    /// <summary>
    /// Set when a drag begins. Once OnEndDrag destroys that object, Unity's null check treats the
    /// reference as empty, so a new drag can start.
    /// </summary>
    public static SlotContent ItemBeingDragged;

    [HideInInspector]
    public GameObject ItemAttachment;

    public BasicItem ITEM {
        get {
            // Unity's null check also covers a destroyed item; either case becomes the shared null
            // object.
            if (item == null)
                item = BasicItem.NullObject;

            return item;
        }
        set {
            item = value;
            // Every assignment redraws the slot. The null object leaves only an empty holder.
            item.AttachModelOnGui(transform);
        }
    }
    public Vector3 startposition;
    public InventorySlot startinventoryslot;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (ItemBeingDragged)
            return;

        if (eventData.button == PointerEventData.InputButton.Right)
            return;

        startinventoryslot = GetComponentInParent<InventorySlot>();
        // Slots flagged NoDragging refuse drags, and OnDrag and OnEndDrag check the same flag
        // again.
        if (startinventoryslot.NoDragging)
            return;

        startposition = transform.position;

        if (!ITEM.Validate)
            return;

        ItemBeingDragged = this;
        transform.SetParent(GetComponentInParent<InventoryRoot>().ItemDragSlot);
        transform.SetAsLastSibling();
        // With raycast blocking off, the pointer reaches whatever lies under the dragged content.
        // The aspect fitter is switched off so the content is no longer fitted to a parent.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
        GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.None;
        startinventoryslot.RemoveItem();

        if (startinventoryslot.PickUpsound)
            startinventoryslot.PickUpsound.Play();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only the content whose drag began acts on it.
        if (ItemBeingDragged != this)
            return;

        if (eventData.button == PointerEventData.InputButton.Right)
            return;

        if (startinventoryslot.NoDragging)
            return;

        if (!ITEM.Validate)
            return;
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (ItemBeingDragged != this)
            return;

        if (eventData.button == PointerEventData.InputButton.Right)
            return;

        if (startinventoryslot.NoDragging)
            return;

        // Only a valid item is put back into the slot the drag started from; then this content
        // object is removed.
        if (ITEM.Validate) startinventoryslot.setItem(ITEM);

        Destroy(gameObject);
    }

    public bool setItem(BasicItem item)
    {
        // An occupied slot refuses the item and returns false.
        if (ITEM.Validate)
            return false;

        ITEM = item;
        return true;
    }

    public void removeItem()
    {
        ITEM = BasicItem.NullObject;
    }
}
