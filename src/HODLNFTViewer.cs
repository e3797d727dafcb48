/*
 * Shows gemstone items from an inventory in a single viewer slot and keeps that inventory in step
 * with wallet data. Start subscribes to the wallet event and, in the editor, fills the inventory
 * with test gems. It then hooks every slot's left, double and right click to ShowSlot and shows
 * slot 0. ShowSlot copies the clicked slot's item into ViewerSlot, whose change event pushes the
 * item on to ViewerPoint. Pages created later by the multi-page inventory get the same click
 * hooks, and OnDestroy removes the static wallet subscription.
 */
using System.Collections.Generic;
using Essentials.UI.UIElements;
using UnityEngine;

public class HODLNFTViewer : MonoBehaviour
{
    public Inventory GemstoneInventory;
    public InventoryMultiPage MultiPageInventory;
    public List<IXRATORGemstone> TestGemstones;
    public ItemSlot ViewerPoint;
    public InventorySlot ViewerSlot;
    public bool EquipingDone;
    public AlphaFade Highlighting;
    public AlphaFade NoGemLayer;

    private void OnDestroy()
    {
        // The wallet event is static, so without this line a destroyed viewer would stay
        // referenced by it and keep receiving responses.
        IXRATORRestService.OnRetrieveWalletData -= IXRATORRestService_OnRetrieveWalletData;
    }

    private void Start()
    {
        IXRATORRestService.OnRetrieveWalletData += IXRATORRestService_OnRetrieveWalletData;
        if (Application.isEditor)
        {
            for (int i = 0; i < TestGemstones.Count; i++)
            {
                GemstoneInventory.AddItem(TestGemstones[i], 0);
            }
        }
        ViewerSlot._onItemChanged += ViewerSlot__onItemChanged;


        // Only slots present at Start are hooked here; pages the multi-page inventory creates
        // later are hooked in MultiPageInventory_OnInventoryCreated.
        for (int s = 0; s < GemstoneInventory.SlotCollection.childCount; s++)
        {
            GemstoneInventory.GetSlot(s)._onLeftClick += ShowSlot;
            GemstoneInventory.GetSlot(s)._onDoubleClick += ShowSlot;
            GemstoneInventory.GetSlot(s)._onRightClick += ShowSlot;
        }
        ShowSlot(GemstoneInventory.GetSlot(0));
        MultiPageInventory.OnInventoryCreated += MultiPageInventory_OnInventoryCreated;
    }

    private void IXRATORRestService_OnRetrieveWalletData(IXRATORRestService.RequestResponse response)
    {
        // Responses for other asset types leave the inventory untouched. A matching response
        // always clears the inventory first, so a failed or empty result leaves no earlier gems
        // behind.
        if (response.assetType != "Gem Fighter")
            return;
        GemstoneInventory.RemoveAllItems();
        if (response.success || response.message == "ok")
        {
            var gems = response.GetAssetList();
            if (gems.Count == 0)
            {
                NoGemLayer.Show();
                return;
            }
            foreach (var gem in gems)
            {
                var key = gem.Key;
                // Each entry's value must be a dictionary with an attributes map, and the
                // converter throws on an unknown color, shape, clarity or cut.
                var asset = gem.Value as Dictionary<string, object>;
                var newGem = IXRATORGemstoneConverter.ConvertToIXRATORGemstone(key, asset);
                GemstoneInventory.AddItem(newGem, 0);
            }
        }
        else
        {
            NoGemLayer.Show();
        }
    }

    private void MultiPageInventory_OnInventoryCreated(Inventory page)
    {
        for (int s = 0; s < page.SlotCollection.childCount; s++)
        {
            page.GetSlot(s)._onLeftClick += ShowSlot;
            page.GetSlot(s)._onDoubleClick += ShowSlot;
            page.GetSlot(s)._onRightClick += ShowSlot;
        }
    }

    private void ShowSlot(InventorySlot caller)
    {
        var item = ViewerSlot.ITEM;

        ViewerSlot.RemoveItem();
        ViewerSlot.setItem(caller.ITEM);
        // The highlight moves onto the clicked slot only when the copied item validates; otherwise
        // it stays on the previous slot.
        if (ViewerSlot.ITEM.Validate)
        {

            Highlighting.transform.SetParent(caller.transform);
            Highlighting.transform.position = caller.transform.position;
            Highlighting.Show();
        }
    }

    private void ViewerSlot__onItemChanged(InventorySlot caller)
    {
        ViewerPoint.Item = caller.ITEM;
    }

    public void SelectSlot(int slot)
    {
        // Out-of-range input falls back to slot 0. For example, -1, or a value equal to the slot
        // count, shows the first slot.
        var index = slot >= 0 && slot < GemstoneInventory.SlotCollection.childCount ? slot : 0;
        ShowSlot(GemstoneInventory.GetSlot(index));
    }
}
