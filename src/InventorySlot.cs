using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One slot of an inventory UI. Its item lives in a SlotContent child, which can be dragged to another slot.
/// </summary>
public class InventorySlot : MonoBehaviour, IDropHandler, IPointerClickHandler
{
    public bool NoDragging;
    public AudioSource PickUpsound;

    public event Action<InventorySlot> _onLeftClick;
    public event Action<InventorySlot> _onDoubleClick;
    public event Action<InventorySlot> _onRightClick;
    public event Action<InventorySlot> _onItemChanged;

    /// <summary>
    /// Never returns null: an empty slot holds the null object.
    /// </summary>
    public BasicItem ITEM => Content.ITEM;

    /// <summary>
    /// The SlotContent child. A dragged content leaves the slot, so a new empty one is made when there is none.
    /// </summary>
    private SlotContent Content
    {
        get
        {
            SlotContent content = GetComponentInChildren<SlotContent>(true);
            if (!content)
            {
                GameObject holder = new GameObject("SlotContent");
                holder.AddComponent<RectTransform>();
                holder.transform.SetParent(transform, false);
                holder.AddComponent<CanvasGroup>();
                holder.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                content = holder.AddComponent<SlotContent>();
            }
            return content;
        }
    }

    /// <summary>
    /// Returns false, and changes nothing, when the slot already holds a valid item.
    /// </summary>
    public bool setItem(BasicItem item)
    {
        if (!Content.setItem(item))
        {
            return false;
        }
        _onItemChanged?.Invoke(this);
        return true;
    }

    public void RemoveItem()
    {
        Content.removeItem();
        _onItemChanged?.Invoke(this);
    }

    /// <summary>
    /// Takes the item being dragged when this slot is empty. The dragged content is then emptied, so its OnEndDrag
    /// does not return the item to the slot it came from.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        SlotContent dragged = SlotContent.ItemBeingDragged;
        if (!dragged)
        {
            return;
        }
        if (setItem(dragged.ITEM))
        {
            dragged.removeItem();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            _onRightClick?.Invoke(this);
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (eventData.clickCount == 2)
            {
                _onDoubleClick?.Invoke(this);
            }
            else
            {
                _onLeftClick?.Invoke(this);
            }
        }
    }
}
