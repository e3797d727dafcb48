/*
 * Tests the gem viewer against a real local wallet asset service. Each test starts that service on
 * port 0, reading a temporary JSON file of four tokens, and points an IXRATORRestService at the
 * URL it reports. Retrieve then pumps engine frames until the static OnRetrieveWalletData event
 * delivers a reply. The handler is attached in the constructor and removed in Dispose, before the
 * service is stopped and the token file is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.EventSystems;
using WalletService;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>HODLNFTViewer fed by IXRATORRestService from the local wallet replacement, started for each test on a free loopback port.</summary>
public class Part003WalletTests : SceneTest, IDisposable
{
    const string Wallet = "0xAB";
    const string Tokens = @"[
        { ""token_id"": ""7"", ""owner"": ""0xab"", ""asset_type"": ""Gem Fighter"", ""attributes"": { ""Color"": ""Water"", ""Shape"": ""Trillon"", ""Clarity"": ""I"", ""Cut"": ""Poor"", ""Carat"": ""0.75"" } },
        { ""token_id"": ""8"", ""owner"": ""0xCD"", ""asset_type"": ""Gem Fighter"", ""attributes"": { ""Color"": ""Fire"", ""Shape"": ""Round"", ""Clarity"": ""FL"", ""Cut"": ""Good"", ""Carat"": ""1"" } },
        { ""token_id"": ""9"", ""owner"": ""0xAB"", ""asset_type"": ""Gem Fighter"", ""attributes"": { ""Color"": ""Light"", ""Shape"": ""Round"", ""Clarity"": ""SI"", ""Cut"": ""Fair"", ""Carat"": ""0.9"" } },
        { ""token_id"": ""10"", ""owner"": ""0xAB"", ""asset_type"": ""Ship"", ""attributes"": { ""Color"": ""Fire"" } } ]";

    readonly string file = Path.GetTempFileName();
    readonly WebApplication service;
    readonly IXRATORRestService rest;
    readonly HODLNFTViewer viewer;
    IXRATORRestService.RequestResponse reply;

    public Part003WalletTests()
    {
        // Any IXRATORGemstoneTemplates already loaded is destroyed before GemAssets.Create runs.
        var old = Resources.Load<IXRATORGemstoneTemplates>(nameof(IXRATORGemstoneTemplates));
        if (old) Object.DestroyImmediate(old);
        GemAssets.Create();
        File.WriteAllText(file, Tokens);
        // Port 0 lets the operating system choose a free port, and service.Urls.First() then gives
        // the address actually bound.
        service = WalletAssetService.Start(new[] { "--port", "0", "--assets", file });
        rest = Spawn<IXRATORRestService>("rest", r => r.RestServiceBaseUrl = service.Urls.First());
        viewer = WalletScene.BuildViewer();
        // The event is static, so it outlives this instance; it is detached first thing in
        // Dispose.
        IXRATORRestService.OnRetrieveWalletData += Replied;
        Engine.RunFrames(1);
    }

    void IDisposable.Dispose()
    {
        IXRATORRestService.OnRetrieveWalletData -= Replied;
        service.StopAsync().Wait();
        File.Delete(file);
        // Inside this explicit interface method, Dispose() resolves to the class's public Dispose,
        // so this does not recurse.
        Dispose();
    }

    void Replied(IXRATORRestService.RequestResponse response) => reply = response;

    void Retrieve(string wallet, string assetType)
    {
        // Clearing the reply first means a reply left over from an earlier call cannot end the
        // wait.
        reply = null;
        rest.RetrieveWalletData(wallet, assetType);
        // Frames are pumped every 2 ms until Replied sets the reply; after 15 seconds the
        // assertion fails the test.
        for (var until = DateTime.UtcNow.AddSeconds(15); reply == null; Thread.Sleep(2))
        {
            Assert.True(DateTime.UtcNow < until, "no reply in time");
            Engine.RunFrames(1);
        }
    }

    /// <summary>
    /// Reads the NFTIDs of the first three slots; a slot holding anything but an IXRATORGemstone
    /// reads as 0.
    /// </summary>
    int[] Gems(Inventory page) => Enumerable.Range(0, 3).Select(i => page.GetSlot(i).ITEM is IXRATORGemstone g ? g.NFTID : 0).ToArray();

    static void Click(InventorySlot slot, PointerEventData.InputButton button, int count = 1)
        => slot.OnPointerClick(new PointerEventData { button = button, clickCount = count });

    bool NoGemShown => viewer.NoGemLayer.GetComponent<CanvasGroup>().alpha == 1;

    [Fact]
    public void WalletGemsFillTheInventoryAndAClickShowsOneInTheViewer()
    {
        Retrieve(Wallet, "Gem Fighter");
        var inventory = viewer.GemstoneInventory;
        // Token 8 belongs to another owner and token 10 is a Ship, so 7 and 9 fill slots 0 and 1
        // and slot 2 stays empty; token 7's lowercase owner still matches 0xAB.
        Assert.Equal(new[] { 7, 9, 0 }, Gems(inventory));
        var trillon = (IXRATORGemstone)inventory.GetSlot(0).ITEM;
        Assert.Equal((IXRATORElement.Water, IXRATORGemstoneShape.Trillon, IXRATORGemstoneCarat.VerySmall), (trillon.Color, trillon.Shape, trillon.Carat));
        Assert.False(NoGemShown);

        Click(inventory.GetSlot(1), PointerEventData.InputButton.Right);
        Assert.Equal(9, ((IXRATORGemstone)viewer.ViewerSlot.ITEM).NFTID);
        Assert.Equal(IXRATORElement.Light, viewer.ViewerPoint.GetComponentInChildren<IXRATORGemstoneObject>().Color);
        // The highlight frame is reparented under the slot that was clicked.
        Assert.Same(inventory.GetSlot(1).transform, viewer.Highlighting.transform.parent);

        // An empty slot empties the viewer and leaves the highlight where it was.
        Click(inventory.GetSlot(2), PointerEventData.InputButton.Left, 2);
        Assert.False(viewer.ViewerSlot.ITEM.Validate);
        Assert.Same(inventory.GetSlot(1).transform, viewer.Highlighting.transform.parent);

        // Index 5 ends up selecting the gem in slot 0.
        viewer.SelectSlot(5);
        Assert.Equal(7, ((IXRATORGemstone)viewer.ViewerSlot.ITEM).NFTID);
        Assert.Same(inventory.GetSlot(0).transform, viewer.Highlighting.transform.parent);

        var page = viewer.MultiPageInventory.CreateInventory();
        // An item placed on a fresh page of the multi-page inventory is selectable by a single
        // left click, just like the main inventory.
        page.AddItem(inventory.GetSlot(1).ITEM, 0);
        Click(page.GetSlot(0), PointerEventData.InputButton.Left);
        Assert.Equal(9, ((IXRATORGemstone)viewer.ViewerSlot.ITEM).NFTID);
        Assert.Same(page.GetSlot(0).transform, viewer.Highlighting.transform.parent);
    }

    [Fact]
    public void OtherAssetTypesAreIgnoredAndEmptyOrFailedRepliesShowTheNoGemLayer()
    {
        Retrieve(Wallet, "Gem Fighter");
        // A Ship reply leaves the gem inventory exactly as the previous gem reply left it.
        Retrieve(Wallet, "Ship");
        Assert.Equal(new[] { 7, 9, 0 }, Gems(viewer.GemstoneInventory));
        Assert.False(NoGemShown);

        // An unknown wallet still succeeds but yields no tokens, which clears the slots and shows
        // the no-gem layer.
        Retrieve("0xEF", "Gem Fighter");
        Assert.True(reply.success);
        Assert.Equal(new[] { 0, 0, 0 }, Gems(viewer.GemstoneInventory));
        Assert.True(NoGemShown);

        Retrieve("0xCD", "Gem Fighter");
        // The layer is hidden first, so the final assertion proves the failed request shows it
        // again.
        viewer.NoGemLayer.Hide();
        // A port is reserved and released at once, giving a loopback URL with nothing listening,
        // so the request fails.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        rest.RestServiceBaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Retrieve("0xCD", "Gem Fighter");
        Assert.False(reply.success);
        Assert.Equal(new[] { 0, 0, 0 }, Gems(viewer.GemstoneInventory));
        Assert.True(NoGemShown);
    }
}
