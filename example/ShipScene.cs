/*
 * Sets up a camera looking straight down at a ship with a hex grid and two carriers, and selects a
 * generated Fire gem. The mouse is then placed over carrier 1 for a hover frame, a left-click
 * frame and a right-click frame. After each, every carrier's item, selection, preview and placed
 * gem are printed. A gun with a bullet launcher and an attack gem fires while Fire1 is held for 60
 * frames, and the bullet clones are counted. Last, three gem models attached to a hull are added
 * to an ItemMeshGenerator and merged, then one is removed and the merge is redone.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A ship on a hex grid with two gem carriers, seen from above: the mouse over a carrier with a gem selected shows the
/// preview, a left click places the gem, a right click clears it. A gem attack fires while Fire1 is held, and three
/// gems attached to a hull are merged into one mesh, again after one is removed.
/// </summary>
public static class ShipScene
{
    public static void Run()
    {
        GemAssets.Create();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The camera sits 10 units up and is pitched 90 degrees, so it looks down the Y axis and
        // the carriers laid out along X sit in view.
        camera.transform.SetPositionAndRotation(new Vector3(0, 10, 0), Quaternion.Euler(90, 0, 0));
        var ship = new GameObject("Ship").AddComponent<ShipController>();
        ship.gameObject.AddComponent<UniversalHexagonGrid>();
        var carriers = new GemstoneCarrier[2];
        for (int i = 0; i < carriers.Length; i++)
        {
            carriers[i] = new GameObject("Carrier " + i).AddComponent<GemstoneCarrier>();
            carriers[i].transform.SetParent(ship.transform);
            carriers[i].transform.localPosition = new Vector3(3 * i, 0, 0);
            carriers[i].selection = new GameObject("Selection");
            carriers[i].selection.transform.SetParent(carriers[i].transform, false);
        }
        ItemSelector._ITEM = IXRATORGemstoneConverter.ConvertToIXRATORGemstone("101", GemAssets.Token("Fire", "Round", "VSI", "Good", "1.1"));
        ItemSelector.DirectionGemstone = 60;

        // The mouse is put on the screen point of carrier 1's world position, so the carrier lies
        // under the cursor for the next frame.
        Input.mousePosition = camera.WorldToScreenPoint(carriers[1].transform.position);
        Engine.RunFrames(1);
        Print("mouse over carrier 1", carriers, ship);
        // Each button is held for exactly one frame and released before the next print, which
        // gives a single click.
        Input.SetMouseButton(0, true);
        Engine.RunFrames(1);
        Input.SetMouseButton(0, false);
        Print("left click", carriers, ship);
        Input.SetMouseButton(1, true);
        Engine.RunFrames(1);
        Input.SetMouseButton(1, false);
        Print("right click", carriers, ship);

        var bullet = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        bullet.name = "Bullet";
        bullet.transform.SetParent(GemAssets.Folder);
        var gun = new GameObject("Gun");
        gun.AddComponent<BulletLauncher>().Bullet = bullet;
        gun.AddComponent<AttackGemstone>();
        Input.SetButton("Fire1", true);
        Engine.RunFrames(60);
        Input.SetButton("Fire1", false);
        // Bullets are counted by the name Instantiate gives their copies, "Bullet(Clone)", across
        // all GameObjects in the scene.
        Console.WriteLine($"Fire1 held for 1 s (cooldown 0.5 s): {GameObject.FindObjectsOfType<GameObject>().Count(g => g.name == "Bullet(Clone)")} bullets");

        var hull = new GameObject("Hull").AddComponent<ItemMeshGenerator>();
        var infos = Enumerable.Range(0, 3).Select(i => ItemSelector._ITEM.AttachModel(hull.transform, new Vector3(2 * i, 0, 0), Quaternion.identity, Vector3.one, false)).ToArray();
        foreach (var info in infos) hull.AddItem(info.ItemName, info);
        hull.UpdateItemMesh(infos[0].ItemName);
        PrintMerged("three gems merged", hull, infos);
        hull.RemoveItem(infos[2].ItemName, infos[2]);
        hull.UpdateItemMesh(infos[2].ItemName);
        PrintMerged("the third removed", hull, infos);
    }

    static void Print(string step, GemstoneCarrier[] carriers, ShipController ship)
    {
        Console.WriteLine(step + ":");
        foreach (var carrier in carriers)
        {
            var preview = carrier.selection.GetComponentInChildren<ItemAttachment>(true);
            var placed = carrier.transform.Find("GEMSTONE")?.GetComponentInChildren<ItemAttachment>();
            Console.WriteLine($"  {carrier.name}: item {(carrier.Item.Validate ? carrier.Item.itemName : "none")}, selection {(carrier.selection.activeSelf ? "shown" : "hidden")}"
                + $", preview {(preview ? preview.name : "none")}, placed {(placed ? placed.name + " turned " + placed.transform.localEulerAngles : "none")}");
        }
        Console.WriteLine($"  ship: {ship.ShipInfos.Count} placed items");
    }

    static void PrintMerged(string step, ItemMeshGenerator hull, ItemAttachmentInfo[] infos)
    {
        // The merged output is found by the LMC_Piece name prefix among the hull's child mesh
        // filters. The renderer count shows how many of the original gem models are still enabled.
        var pieces = hull.GetComponentsInChildren<MeshFilter>().Where(f => f.name.StartsWith("LMC_Piece")).ToArray();
        Console.WriteLine($"{step}: {pieces.Length} piece(s), {pieces.Sum(p => p.sharedMesh.vertexCount)} vertices, "
            + $"bounds {string.Join(" ", pieces.Select(p => p.sharedMesh.bounds.ToString()))}, source renderers on: {infos.Count(i => i.renderer.enabled)}");
    }
}
