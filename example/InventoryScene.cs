/*
 * Builds a four-slot inventory in code, fills it through AddItem, moves contents by calling the
 * drag handlers directly, and prints every slot after each step. It then hands one slot's item to
 * a standalone ItemSlot and reads what appears under it. Build and Page only wire objects
 * together, while Run, Drag and Print drive them. Each print follows a run of frames, so it reads
 * state after the per-frame updates.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An inventory of four slots: two gems and an icon-only item added, one gem dragged to an empty slot, one dragged onto
/// a taken slot (refused, so it goes back), then a gem attached to a model. Slot contents after each step.
/// </summary>
public static class InventoryScene
{
    public static void Run()
    {
        GemAssets.Create();
        // Build(4) makes four slot objects under SlotCollection, so the indices 0 to 3 used with
        // GetSlot below reach every slot.
        var inventory = Build(4);

        var potion = ScriptableObject.CreateInstance<BasicItem>();
        // Both the object name and itemName are "Potion"; Print reports itemName.
        potion.name = potion.itemName = "Potion";
        // Sprites(..., 1)[0] takes the single sprite asked for; Print shows its name when a slot
        // displays it through an Image.
        potion.itemIcon = GemAssets.Sprites("Potion icon", 1)[0];
        inventory.AddItem(IXRATORGemstoneConverter.ConvertToIXRATORGemstone("101", GemAssets.Token("Fire", "Round", "VSI", "Good", "1.1")), 0);
        inventory.AddItem(potion, 0);
        inventory.AddItem(IXRATORGemstoneConverter.ConvertToIXRATORGemstone("202", GemAssets.Token("Ice", "Princess", "FL", "Excellent", "1.25")), 0);
        Engine.RunFrames(20);
        Print("three items added", inventory);

        Drag(inventory.GetSlot(0), inventory.GetSlot(3));
        Print("slot 0 dragged to slot 3", inventory);
        Drag(inventory.GetSlot(1), inventory.GetSlot(2));
        Print("slot 1 dragged onto slot 2, which is taken", inventory);

        var model = new GameObject("Ship").AddComponent<ItemSlot>();
        // The model receives whatever item sits in slot 3 after both drags. The lines below look
        // for the gem object and the attachment among the model's children after this assignment.
        model.Item = inventory.GetSlot(3).ITEM;
        var gem = model.GetComponentInChildren<IXRATORGemstoneObject>();
        Console.WriteLine($"attached to {model.name}: {model.Item.itemName} as {model.GetComponentInChildren<ItemAttachment>().name}, "
            + $"{gem.GemManipulator.GetComponent<MeshFilter>().sharedMesh.vertexCount} vertices, seed {gem.InitialSeed}");
    }

    /// <summary>An inventory of the given number of slots under an inventory root on the UI layer.</summary>
    public static Inventory Build(int slots)
    {
        var root = new GameObject("InventoryCanvas").AddComponent<InventoryRoot>();
        // Layer 5 is Unity's built-in UI layer index.
        root.gameObject.layer = 5;
        // The drag slot sits under the root beside the inventory, not in SlotCollection, so Print,
        // which walks only SlotCollection, never lists it.
        root.ItemDragSlot = new GameObject("DragSlot").transform;
        root.ItemDragSlot.SetParent(root.transform);
        return Page(root.transform, slots);
    }

    /// <summary>An inventory page under parent: its slots, each with a pick-up sound.</summary>
    public static Inventory Page(Transform parent, int slots)
    {
        var inventory = new GameObject("Inventory").AddComponent<Inventory>();
        inventory.transform.SetParent(parent);
        inventory.SlotCollection = new GameObject("Slots").transform;
        inventory.SlotCollection.SetParent(inventory.transform);
        for (int i = 0; i < slots; i++)
        {
            var slot = new GameObject("Slot " + i).AddComponent<InventorySlot>();
            slot.transform.SetParent(inventory.SlotCollection);
            // Each slot gets its own AudioSource; Drag reads isPlaying on the source slot's one
            // right after OnBeginDrag.
            slot.PickUpsound = slot.gameObject.AddComponent<AudioSource>();
        }
        return inventory;
    }

    static void Drag(InventorySlot from, InventorySlot to)
    {
        var content = from.GetComponentInChildren<SlotContent>();
        // One pointer event, left button at (10, 10), is passed to every handler of the drag.
        var pointer = new PointerEventData { button = PointerEventData.InputButton.Left, position = new Vector2(10, 10) };
        // The handlers run in event-system order: begin and drag on the content, drop on the
        // target slot, then end drag on the content, so the drop happens before the drag ends.
        content.OnBeginDrag(pointer);
        Console.WriteLine($"dragging {content.ITEM.itemName} (pick-up sound {(from.PickUpsound.isPlaying ? "played" : "silent")})");
        content.OnDrag(pointer);
        to.OnDrop(pointer);
        content.OnEndDrag(pointer);
        Engine.RunFrames(20);
    }

    static void Print(string step, Inventory inventory)
    {
        Console.WriteLine(step + ":");
        for (int i = 0; i < inventory.SlotCollection.childCount; i++)
        {
            var slot = inventory.GetSlot(i);
            // itemtexture and the Image lookup use Unity's object-to-bool test. An attachment with
            // a texture reports its camera's render count and layer, otherwise its Image sprite
            // name, otherwise "nothing".
            var shown = slot.GetComponentsInChildren<ItemGuiAttachment>().Select(h => h.itemtexture
                ? $"model rendered {h.itemcamera.renderCount}x on layer {h.gameObject.layer}"
                : h.GetComponent<Image>() ? "icon " + h.GetComponent<Image>().sprite.name : "nothing");
            // A slot reads as empty when its ITEM's Validate is false; a slot with no attachments
            // ends in "shows nothing".
            Console.WriteLine($"  {slot.name}: {(slot.ITEM.Validate ? slot.ITEM.itemName : "empty")}, shows {(shown.Any() ? string.Join(" + ", shown) : "nothing")}");
        }
    }
}
