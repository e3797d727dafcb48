/*
 * Runs an end-to-end check of the gem viewer against a local wallet service. Run starts the
 * service, builds the viewer, points a REST client at the service's address and asks for one
 * wallet's gems. It then prints each slot, clicks slot 1 and prints what the viewer shows, and
 * finally asks for a second wallet. The local flag done is shared between the static reply handler
 * and Retrieve, and it is reset before each request.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Essentials.UI.UIElements;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.EventSystems;
using WalletService;

/// <summary>
/// HODLNFTViewer fed by IXRATORRestService from the local wallet replacement (stubs/WalletService), started on a free
/// loopback port with the two gems of its assets file: the viewer's slots after the wallet reply, the gem shown after a
/// click, then a wallet with no gems.
/// </summary>
public static class WalletScene
{
    const string Wallet = "0x5E11E7A11E7000000000000000000000000000A1";

    public static void Run()
    {
        // Port 0 lets the system pick a free port, and service.Urls.First() below reads the
        // address that was actually bound.
        WebApplication service = WalletAssetService.Start(new[] { "--port", "0", "--assets", Path.Combine(AppContext.BaseDirectory, "assets.json") });
        try
        {
            // Must come before BuildViewer, whose page prefab is parented to GemAssets.Folder.
            GemAssets.Create();
            var viewer = BuildViewer();

            var rest = new GameObject("RestService").AddComponent<IXRATORRestService>();
            rest.RestServiceBaseUrl = service.Urls.First();
            Console.WriteLine("service: " + rest.RestServiceBaseUrl);
            bool done = false;
            // The event is static, so this handler answers every request that follows, including
            // the second wallet.
            IXRATORRestService.OnRetrieveWalletData += response =>
            {
                Console.WriteLine($"  reply: {response.assetType}, success {response.success}, '{response.message}', {response.GetAssetList().Count} asset(s)");
                done = true;
            };
            Engine.RunFrames(1);

            void Retrieve(string wallet)
            {
                Console.WriteLine($"wallet {wallet}, Gem Fighter:");
                done = false;
                rest.RetrieveWalletData(wallet, "Gem Fighter");
                // Steps frames every 2 ms until the reply arrives or 20 seconds pass. The
                // request's own 15 second timeout means a failed reply still sets done before the
                // deadline.
                for (var until = DateTime.UtcNow.AddSeconds(20); !done && DateTime.UtcNow < until; Thread.Sleep(2)) Engine.RunFrames(1);
                // Runs one more frame after the reply, so work done in the frame after the event
                // shows up in the slots.
                Engine.RunFrames(1);
                for (int i = 0; i < viewer.GemstoneInventory.SlotCollection.childCount; i++)
                {
                    var item = viewer.GemstoneInventory.GetSlot(i).ITEM as IXRATORGemstone;
                    // Uses Unity's object truth test, so a null item or a non-gem item prints as
                    // empty.
                    Console.WriteLine($"  slot {i}: " + (item ? $"#{item.NFTID} {item.Color} {item.Shape}, {item.Clarity}, {item.Cut}, {item.Carat}" : "empty"));
                }
                Console.WriteLine($"  no-gem layer alpha {viewer.NoGemLayer.GetComponent<CanvasGroup>().alpha}");
            }

            Retrieve(Wallet);
            Console.WriteLine("click on slot 1:");
            // Left button with clickCount 1 takes InventorySlot's _onLeftClick path rather than
            // the double-click one.
            viewer.GemstoneInventory.GetSlot(1).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left, clickCount = 1 });
            Engine.RunFrames(1);
            var shown = viewer.ViewerPoint.GetComponentInChildren<IXRATORGemstoneObject>();
            Console.WriteLine($"  viewer slot: {viewer.ViewerSlot.ITEM.itemName} #{((IXRATORGemstone)viewer.ViewerSlot.ITEM).NFTID}; "
                + $"model {shown.Color} {shown.Shape}, {shown.GemManipulator.GetComponent<MeshFilter>().sharedMesh.vertexCount} vertices");
            Console.WriteLine($"  highlight on {viewer.Highlighting.transform.parent.name}, alpha {viewer.Highlighting.GetComponent<CanvasGroup>().alpha}");
            Retrieve("0x0000000000000000000000000000000000000B0B");
        }
        finally
        {
            // Stops the service even when a step throws; Wait blocks until it has shut down.
            service.StopAsync().Wait();
        }
    }

    /// <summary>A viewer of four slots, whose later pages copy a page of four, under an inventory root on the UI layer.
    /// The gem assets must exist.</summary>
    public static HODLNFTViewer BuildViewer()
    {
        var root = new GameObject("ViewerCanvas").AddComponent<InventoryRoot>();
        // Layer 5 is Unity's built-in UI layer.
        root.gameObject.layer = 5;
        var viewer = new GameObject("HODLNFTViewer").AddComponent<HODLNFTViewer>();
        viewer.transform.SetParent(root.transform);
        viewer.GemstoneInventory = InventoryScene.Page(viewer.transform, 4);
        viewer.MultiPageInventory = new GameObject("Pages").AddComponent<InventoryMultiPage>();
        viewer.MultiPageInventory.transform.SetParent(viewer.transform);
        viewer.MultiPageInventory.PagePrefab = InventoryScene.Page(GemAssets.Folder, 4);
        viewer.ViewerSlot = new GameObject("ViewerSlot").AddComponent<InventorySlot>();
        viewer.ViewerSlot.transform.SetParent(viewer.transform);
        viewer.ViewerPoint = new GameObject("ViewerPoint").AddComponent<ItemSlot>();
        viewer.Highlighting = new GameObject("Highlight").AddComponent<AlphaFade>();
        viewer.NoGemLayer = new GameObject("NoGemLayer").AddComponent<AlphaFade>();
        // Starts hidden, so the alpha printed after each reply reflects what the viewer did.
        viewer.NoGemLayer.Hide();
        return viewer;
    }
}
