/*
 * Holds one gemstone on a grid cell and lets the player place or remove it with the mouse. Each
 * frame it hides the selection marker. When the selected item is a gemstone and the grid's mouse
 * position is within one unit, it shows the marker with a preview. The left button places the
 * selected item on an empty cell, and the right button clears a filled one. Assigning Item
 * attaches the model under a GEMSTONE child, turns it by ItemSelector.DirectionGemstone and
 * updates the parent ShipController.
 */
using UnityEngine;

public class GemstoneCarrier : MonoBehaviour
{

    private BasicItem item;
    private Transform attachmentTarget;

    public BasicItem Item { 
        get {
            // Unity's bool check also catches a destroyed item, which is replaced by the shared
            // null object.
            if (!item)
            {
                item = BasicItem.NullObject;
            }
            return item;
        }
        set {
            if (attachmentTarget == null)
            {
                // The child that holds the model is created on the first assignment, at this
                // object's origin.
                attachmentTarget = new GameObject("GEMSTONE").transform;
                attachmentTarget.SetParent(transform);
                attachmentTarget.localScale = new Vector3(1, 1, 1);
                attachmentTarget.localPosition = new Vector3(0, 0, 0);
                attachmentTarget.localRotation = Quaternion.identity;
            }


            item = value;

            // When a cell is cleared, the old attachment's info is removed from the ship before
            // that attachment is replaced.
            if (!item.Validate && attachment != null)
            {
                GetComponentInParent<ShipController>().RemoveShipInfo(attachment);
            }

            // AttachModel destroys the previous model. For the null object it returns info with a
            // null transform, so nothing is rotated or added.
            attachment = item.AttachModel(attachmentTarget);

            if (attachment.ItemAttachment)
            {
                attachment.ItemAttachment.localRotation = Quaternion.Euler(0, ItemSelector.DirectionGemstone, 0);
            }

            if (item.Validate)
            {
                GetComponentInParent<ShipController>().AddShipInfo(attachment);
            }
        
        }
    }

    public GameObject selection;
    UniversalHexagonGrid Hexagrid;
    // Start is called before the first frame update
    void Start()
    {
        Hexagrid = GetComponentInParent<UniversalHexagonGrid>();
    }

    // Update is called once per frame
    void Update()
    {
        // The marker is hidden first and shown again in OnMouseOver, so it stays visible only on
        // frames when the mouse is near.
        OnMouseExit();
        if(!Camera.main) { return; }
        if (ItemSelector._ITEM.itemType != ItemType.Gemstone) { return; }
        if (!Hexagrid) { return; }
        // sqrMagnitude below 1 means closer than one unit. An offset of (0.6, 0, 0.6) gives 0.72
        // and counts as hovering.
        if (((Hexagrid.MousePosition - this.transform.position).sqrMagnitude) < 1) {
            OnMouseOver();
        }
   
    }

    ItemAttachmentInfo attachment;

    void OnMouseOver()
    {
        selection.SetActive(true);

        if (!Item.Validate)
        {
            // The preview is rebuilt on every hovered frame. A selected item that is not a
            // Gemstone yields Gemstone's null object and so shows no preview.
            ItemAttachmentInfo preview = ItemSelector._ITEM.DownCast<Gemstone>().AttachPreviewModel(selection.transform);
            if (preview.ItemAttachment)
            {
                preview.ItemAttachment.localRotation = Quaternion.Euler(0, ItemSelector.DirectionGemstone, 0);
            }

            // The button is checked while held. Once a valid item is placed, Validate is true and
            // later frames take the else branch.
            if (Input.GetMouseButton(0))
            {
                Item = ItemSelector._ITEM;
            }
        }
        else
        {
            selection.SetActive(false);
            if (Input.GetMouseButton(1))
            {
                Item = BasicItem.NullObject;
            }
        }
    }

    void OnMouseExit()
    {
        selection.SetActive(false);
    }
}
