/*
 * Tests items, gemstones and inventory against gem assets that the constructor rebuilds before
 * every test. Gems come from the converter, built from attribute tokens; they are round-tripped
 * through serialized text, attached as models, generated from seeds, dropped, placed on a ship and
 * merged into meshes. Inventory tests move them between slots through the drag handlers. Several
 * tests set static state such as ItemSelector._ITEM or use Unity's global Random. Many assertions
 * follow a RunFrames call so that deferred destruction and start-up have happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>Items, inventory and gemstones of part 003, with the example's gem assets.</summary>
public class Part003ItemsTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so fresh assets from GemAssets.Create back each
    /// test's Instance and Gem calls.
    /// </summary>
    public Part003ItemsTests()
    {
        // The templates asset of an earlier test points at destroyed prefabs; dropping it makes the game load anew.
        var old = Resources.Load<IXRATORGemstoneTemplates>(nameof(IXRATORGemstoneTemplates));
        if (old) Object.DestroyImmediate(old);
        GemAssets.Create();
    }

    /// <summary>
    /// Builds a gem from a token of five attributes. The defaults give a Fire Round gem, and tests
    /// change one attribute at a time.
    /// </summary>
    static IXRATORGemstone Gem(string id, string color = "Fire", string shape = "Round", string clarity = "VSI", string cut = "Good", string carat = "1.1")
        => IXRATORGemstoneConverter.ConvertToIXRATORGemstone(id, GemAssets.Token(color, shape, clarity, cut, carat));

    /// <summary>
    /// Gives an item with a name and an icon but no model, for the icon fallbacks.
    /// </summary>
    static BasicItem IconItem()
    {
        var item = ScriptableObject.CreateInstance<BasicItem>();
        item.itemName = "Potion";
        item.itemIcon = GemAssets.Sprites("Potion", 1)[0];
        return item;
    }

    // ---- BasicItem ----

    [Fact]
    public void GemJsonRoundTripRebuildsFromTheTemplateOfItsColorAndShape()
    {
        var gem = Gem("42", "Water", "Trillon", "VVSI", "Fair", "0.9");
        var back = (IXRATORGemstone)BasicItem.Deserialize(gem.Serialize());
        var template = IXRATORGemstoneTemplates.Instance.Gemstones_Trillon[(int)IXRATORElement.Water];

        Assert.Equal(gem.GetKey(), back.GetKey());
        Assert.Equal((42, IXRATORGemstoneShape.Trillon), (back.NFTID, back.Shape));
        // The copy shares the template's model but is a new object, and the template's NFTID stays
        // -1, so deserializing leaves the template unchanged.
        Assert.Same(template.itemModel, back.itemModel);
        Assert.NotSame(template, back);
        Assert.Equal(-1, template.NFTID);
    }

    [Fact]
    public void DeserializeKeepsTheTypeAndGivesTheNullObjectForBadData()
    {
        var copy = BasicItem.Deserialize(ScriptableObject.CreateInstance<Gemstone>().Serialize());
        Assert.IsType<Gemstone>(copy);

        // An empty object, an unknown type name, a non-item type and text that is not JSON all
        // give the same NullObject instance, with no exception.
        Assert.Same(BasicItem.NullObject, BasicItem.Deserialize("{}"));
        Assert.Same(BasicItem.NullObject, BasicItem.Deserialize("{\"itemType\":\"NoSuchItem\"}"));
        Assert.Same(BasicItem.NullObject, BasicItem.Deserialize("{\"itemType\":\"" + typeof(ItemSlot).AssemblyQualifiedName + "\"}"));
        Assert.Same(BasicItem.NullObject, BasicItem.Deserialize("not json"));
    }

    [Fact]
    public void AttachModelReplacesEarlierAttachmentsAndFallsBackToTheIcon()
    {
        var target = new GameObject("Target").transform;
        var gem = Gem("5");
        var first = gem.AttachModel(target);
        // Attached generated the gem: its inclusion and crack materials are on.
        Assert.Equal(6, first.renderer.sharedMaterials.Length);
        Assert.Equal(6, first.filter.sharedMesh.subMeshCount);

        var second = gem.AttachModel(target);
        var posed = gem.AttachModel(target, new Vector3(1, 2, 3), Quaternion.identity, Vector3.one * 2, false);
        // The frame lets Unity finish the deferred destroy before the first attachment is checked.
        Engine.RunFrames(1);
        Assert.False(first.ItemAttachment);
        Assert.True(second.ItemAttachment);
        Assert.Equal((new Vector3(1, 2, 3), Vector3.one * 2), (posed.ItemAttachment.localPosition, posed.ItemAttachment.localScale));

        second.ChangeLayer(7);
        // ChangeLayer reaches every descendant, inactive ones included.
        Assert.All(second.ItemAttachment.GetComponentsInChildren<Transform>(true), t => Assert.Equal(7, t.gameObject.layer));
        second.DestroyAttachment();
        Assert.False(second.ItemAttachment);

        var preview = gem.AttachPreviewModel(target);
        Assert.Equal("GemPreview (placeholder)(Clone)", preview.ItemAttachment.name);
        // A preview with no model is shown too, posed or not.
        var previewOnly = IconItem();
        previewOnly.Preview = gem.Preview;
        Assert.True(previewOnly.AttachPreviewModel(target).ItemAttachment);
        Assert.True(previewOnly.AttachPreviewModel(target, Vector3.zero, Quaternion.identity, Vector3.one, true).ItemAttachment);

        var icon = IconItem().AttachModel(target);
        Assert.Null(icon.filter);
        Assert.Equal("Potion 0", icon.ItemAttachment.GetComponent<SpriteRenderer>().sprite.name);
        // The null object has nothing to show and gives a null attachment.
        Assert.Null(BasicItem.NullObject.AttachModel(target).ItemAttachment);
    }

    [Fact]
    public void NullObjectDownCastCompareAndResize()
    {
        var gem = Gem("5");
        Assert.False(BasicItem.NullObject.Validate);
        Assert.True(gem.Validate);
        // The gem token item is a Gemstone, which the carriers cast to.
        Assert.Same(gem, gem.DownCast<Gemstone>());
        // A cast to a type the item is not gives the typed null object singleton.
        Assert.Same(BasicItem.NULLOBJECT<IXRATORGemstone>(), IconItem().DownCast<IXRATORGemstone>());
        var destroyed = Object.Instantiate(gem);
        Object.DestroyImmediate(destroyed);
        // A destroyed item also gives the null object.
        Assert.Same(BasicItem.NULLOBJECT<Gemstone>(), destroyed.DownCast<Gemstone>());

        var same = Object.Instantiate(gem);
        var other = Object.Instantiate(gem);
        other.ID = 2;
        // Copies compare equal until their ID differs.
        Assert.True(BasicItem.Compare(gem, same));
        Assert.False(BasicItem.Compare(gem, other));

        var list = new List<IXRATORGemstone> { gem, other };
        // ResizeItemlist pads with the typed null object or cuts from the end, and returns a new
        // list: the source keeps its two entries.
        Assert.Equal(new[] { gem, other, BasicItem.NULLOBJECT<IXRATORGemstone>() }, BasicItem.ResizeItemlist(list, 3));
        Assert.Equal(new[] { gem }, BasicItem.ResizeItemlist(list, 1));
        Assert.Equal(2, list.Count);
    }

    [Fact]
    public void TooltipHoldsItemAndGemTexts()
    {
        var gem = Gem("9", shape: "Princess", clarity: "SI", carat: "0.75");
        gem.itemEff = new[] { "Burns" };
        var tooltip = new Dictionary<string, string>();
        gem.CreateTooltipInformation(tooltip);

        Assert.Equal("Fire Princess", tooltip["ItemName"]);
        Assert.Equal("Burns", tooltip["ItemEffect_0"]);
        Assert.Equal("#9", tooltip["NFTID"]);
        Assert.Equal("0.75", tooltip["Carat"]);
        // The shape entry holds a description, Square for Princess, rather than the shape's name.
        Assert.Equal("Square", tooltip["Shape_Description"]);
        Assert.Equal("Slightly Included (SI)", tooltip["Clarity_Description"]);
    }

    // ---- IXRATORGemstone and the converter ----

    [Fact]
    public void ConverterMakesGemsOfWalletAttributes()
    {
        var gem = Gem("7", "Thunder", "Princess", "VVSI", "VeryGood", "1");
        Assert.Equal(3 + 3 + 2, gem.Rarity);
        Assert.Equal("GEMSTONE_1_Thunder_VVSI_VeryGood_Medium_Gemstone", gem.GetKey());
        Assert.Equal(7, gem.NFTID);
        Assert.Equal(IXRATORGemstoneCarat.VeryBig, Gem("8", carat: "0.8").Carat);
        Assert.Equal(IXRATORGemstoneCarat.Small, Gem("8", carat: "0.9").Carat);

        // Any unknown attribute text throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Gem("1", color: "Plasma"));
        Assert.Throws<ArgumentException>(() => Gem("1", shape: "Oval"));
        Assert.Throws<ArgumentException>(() => Gem("1", clarity: "X"));
        Assert.Throws<ArgumentException>(() => Gem("1", cut: "Bad"));
    }

    // ---- gem model, card and palette ----

    static IXRATORGemstoneObject Model(IXRATORGemstoneShape shape = IXRATORGemstoneShape.Round)
    {
        var list = shape == IXRATORGemstoneShape.Round ? IXRATORGemstoneTemplates.Instance.Gemstones_Round : IXRATORGemstoneTemplates.Instance.Gemstones_Princess;
        return Object.Instantiate(list[0].itemModel).GetComponent<IXRATORGemstoneObject>();
    }

    [Fact]
    public void GenerateGemstoneIsSeededAndRestoresTheRandomState()
    {
        var model = Model(IXRATORGemstoneShape.Princess);
        model.InitialSeed = 5;
        model.Clarity = IXRATORGemstoneClarity.I;
        model.Cut = IXRATORGemstoneCut.Excellent;
        model.Carat = IXRATORGemstoneCarat.Big;
        // Seeding 99 and reading once gives the value expected next. Generation in between must
        // restore Unity's global Random state for the same value to come out.
        Random.InitState(99);
        float expected = Random.value;
        Random.InitState(99);
        model.GenerateGemstone();
        Assert.Equal(expected, Random.value);

        var mesh = model.GemManipulator.GetComponent<MeshFilter>().sharedMesh;
        var vertices = mesh.vertices;
        Assert.Same(model.ShapeSettings.PrincessMesh, model.GemManipulator._OriginalMesh);
        // One octahedron (8 triangles) an inclusion: clarity I takes 8 to 11 inclusions and 4 to 5 cracks.
        Assert.InRange(mesh.GetTriangles(4).Length / 24, 8, 11);
        Assert.InRange(mesh.GetTriangles(5).Length / 24, 4, 5);
        Assert.Equal(model.CutSettings.CutScalings[4] * 1.25f, model.GemManipulator.transform.localScale);
        Assert.Same(model.InclusionSettings.CracksMaterial, model.GemManipulator.GetComponent<MeshRenderer>().sharedMaterials[5]);
        Assert.Equal("I", model.NFTCard.InclusionSettings.InclusionTextDisplay.text);

        model.GenerateGemstone();
        // The same seed rebuilds the same vertices, while seed 6 gives different ones.
        Assert.Equal(vertices, mesh.vertices);
        model.InitialSeed = 6;
        model.GenerateGemstone();
        Assert.NotEqual(vertices, mesh.vertices);

        model.Clarity = IXRATORGemstoneClarity.FL;
        model.GenerateGemstone();
        // FL drops the inclusion and crack materials, leaving 4 of 6.
        Assert.Equal(4, model.GemManipulator.GetComponent<MeshRenderer>().sharedMaterials.Length);
    }

    [Fact]
    public void CardShowsTheGradesAndKeepsItsGradingAboveEveryThreshold()
    {
        var card = Model().NFTCard;
        card.Shape = IXRATORGemstoneShape.Trillon;
        card.Color = IXRATORElement.Light;
        card.Clarity = IXRATORGemstoneClarity.VSI;
        card.Cut = IXRATORGemstoneCut.Fair;
        card.Carat = IXRATORGemstoneCarat.Small;
        card.PreviewGemstone();

        Assert.Equal("Grading 1", card.CardImage.sprite.name);
        Assert.Equal("Shape 2", card.ShapeSettings.ShapeSymbolImage.sprite.name);
        Assert.Equal("Trillon inclusions 2", card.InclusionSettings.InclusionSymbolImage.sprite.name);
        Assert.Equal(("Light", "Fair", "0.9 ct"), (card.ColorSettings.ColorTextDisplay.text, card.CutSettings.CutTextDisplay.text, card.CaratSettings.CaratTextDisplay.text));
        Assert.Equal(0.7f, card.CutSettings.CutSymbolImage.transform.localScale.x, 4);

        card.CardGradingsThreshold = new[] { 1, 2, 3 };
        card.Carat = IXRATORGemstoneCarat.VeryBig;
        card.PreviewGemstone();
        Assert.Equal("Grading 1", card.CardImage.sprite.name);
    }

    [Fact]
    public void PaletteBuildsEveryGradeCombinationOnce()
    {
        var palette = new GameObject("Palette").AddComponent<IXRATORGemstonePallete>();
        palette.ReferenceGemstone = Gem("3");
        palette.ProceduralGemstoneReference = palette.ReferenceGemstone.itemModel.GetComponent<IXRATORGemstoneObject>();
        palette.CreatePallette();
        // Two calls still give 125 children, the 5 grades each of carat, clarity and cut, all
        // distinct, so the second call replaces rather than adds.
        palette.CreatePallette();

        var gems = palette.GetComponentsInChildren<IXRATORGemstoneObject>();
        Assert.Equal(125, gems.Length);
        Assert.Equal(125, gems.Select(g => (g.Carat, g.Clarity, g.Cut)).Distinct().Count());
        // Each gem takes the reference gem's ID, 3, as its seed.
        Assert.All(gems, g => Assert.Equal(3, g.InitialSeed));
    }

    // ---- ability and drop ----

    class Ability : MonoBehaviour, IProceduralAbility
    {
        /// <summary>
        /// Keeps whatever blackboard the gem ability hands over.
        /// </summary>
        public Dictionary<string, float> Blackboard;
        public void ModifyAbility(Dictionary<string, float> blackboard) => Blackboard = blackboard;
    }

    [Fact]
    public void AttachedPushesTheGradesIntoModelAndAbilities()
    {
        var model = Model();
        var child = new GameObject("Ability");
        child.transform.SetParent(model.transform);
        var ability = child.AddComponent<Ability>();
        // The child is made inactive, yet it is still expected to receive the blackboard.
        child.SetActive(false);

        model.GetComponent<IXRATORGemstoneAbility>().Attached(Gem("77", clarity: "SI", cut: "VeryGood", carat: "0.75"));

        // The gem's ID, 77, becomes the model's seed.
        Assert.Equal((77, IXRATORGemstoneCut.VeryGood), (model.InitialSeed, model.Cut));
        Assert.Equal("SI", model.NFTCard.InclusionSettings.InclusionTextDisplay.text);
        Assert.Equal(new Dictionary<string, float> { ["SIZE"] = 0, ["DAMAGE"] = 3, ["CLARITY"] = 1 }, ability.Blackboard);
    }

    class Seed : IRNGSeedProvider
    {
        public ulong Value;
        public ulong GetSeed() => Value;
    }

    class Start : IRNGStartValueProvider
    {
        public int RNGStartValue { get; set; }
    }

    [Fact]
    public void ItemDropPicksASeededTemplateAtTheLowestGrades()
    {
        // Builds a drop on an ItemSlot from the round templates with the given seed and start
        // value. It checks the lowest grades, a model child, and that the item is a copy rather
        // than a template.
        string Drop(ulong seed, int start)
        {
            var go = new GameObject("Drop");
            go.AddComponent<ItemSlot>();
            var drop = go.AddComponent<IXRATORGemstoneItemDrop>();
            drop.Gemstones = IXRATORGemstoneTemplates.Instance.Gemstones_Round;
            drop.Seed = new Seed { Value = seed };
            drop.StartValue = new Start { RNGStartValue = start };
            drop.SetItem();
            var gem = (IXRATORGemstone)go.GetComponent<ItemSlot>().Item;
            Assert.Equal((IXRATORGemstoneCarat.VerySmall, IXRATORGemstoneCut.Poor, IXRATORGemstoneClarity.I), (gem.Carat, gem.Cut, gem.Clarity));
            Assert.True(go.GetComponentInChildren<IXRATORGemstoneObject>());
            Assert.DoesNotContain(gem, drop.Gemstones);
            return gem.itemName;
        }

        // The same seed and start value pick the same template, and eight start values pick more
        // than one.
        Assert.Equal(Drop(11, 2), Drop(11, 2));
        Assert.True(Enumerable.Range(0, 8).Select(i => Drop(11, i)).Distinct().Count() > 1);
    }

    // ---- ship: carriers, attack, merged item meshes ----

    [Fact]
    public void CarrierPreviewsPlacesAndClearsTheSelectedGem()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The camera hangs 10 above, looking straight down, so mouse positions map onto the ground
        // plane.
        camera.transform.SetPositionAndRotation(new Vector3(0, 10, 0), Quaternion.Euler(90, 0, 0));
        var ship = new GameObject("Ship").AddComponent<ShipController>();
        ship.gameObject.AddComponent<UniversalHexagonGrid>();
        var carrier = new GameObject("Carrier").AddComponent<GemstoneCarrier>();
        carrier.transform.SetParent(ship.transform);
        carrier.selection = new GameObject("Selection");
        carrier.selection.transform.SetParent(carrier.transform);
        var gem = Gem("12");
        // ItemSelector is static and outlives the test. An icon item gives no preview.
        ItemSelector._ITEM = IconItem();
        ItemSelector.DirectionGemstone = 30;

        Engine.RunFrames(1);
        Assert.False(carrier.selection.activeSelf);
        ItemSelector._ITEM = gem;
        // A gem is selected but the mouse is at x 3, too far from the carrier, so no preview
        // shows.
        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(3, 0, 0));
        Engine.RunFrames(1);
        Assert.False(carrier.selection.activeSelf);

        // At x 0.5 the preview shows.
        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(0.5f, 0, 0));
        Engine.RunFrames(1);
        Assert.True(carrier.selection.activeSelf);
        // The preview is turned about Y, as the placed gem is.
        Assert.Equal(30f, carrier.selection.GetComponentInChildren<ItemAttachment>().transform.localEulerAngles.y, 3);
        Assert.Empty(ship.ShipInfos);

        // A left click places the gem, and ShipInfos gets its attachment with the same 30° turn.
        Input.SetMouseButton(0, true);
        Engine.RunFrames(1);
        Input.SetMouseButton(0, false);
        Assert.Same(gem, carrier.Item);
        var placed = Assert.Single(ship.ShipInfos).ItemAttachment;
        Assert.Equal(30f, placed.localEulerAngles.y, 3);
        Engine.RunFrames(1);
        // On the next frame the preview is hidden, since the carrier is filled.
        Assert.False(carrier.selection.activeSelf);

        // A right click clears the carrier and ShipInfos, and destroys the placed attachment.
        Input.SetMouseButton(1, true);
        Engine.RunFrames(1);
        Assert.False(carrier.Item.Validate);
        Assert.Empty(ship.ShipInfos);
        Assert.False(placed);
    }

    [Fact]
    public void AttackGemstoneFiresWhileFire1IsHeldAfterEachCooldown()
    {
        var bullet = new GameObject("Bullet");
        bullet.transform.SetParent(GemAssets.Folder);
        var gun = new GameObject("Gun");
        gun.transform.position = new Vector3(1, 2, 3);
        gun.AddComponent<BulletLauncher>().Bullet = bullet;
        gun.AddComponent<AttackGemstone>();
        int Bullets() => Object.FindObjectsOfType<GameObject>().Count(g => g.name == "Bullet(Clone)");

        // Ten frames without Fire1 fire nothing.
        Engine.RunFrames(10);
        Assert.Equal(0, Bullets());
        Input.SetButton("Fire1", true);
        // The first frame with Fire1 held fires at once. The next shot comes 30 to 33 frames after
        // the first.
        Engine.RunFrames(1);
        Assert.Equal(1, Bullets());
        Engine.RunFrames(29);
        Assert.Equal(1, Bullets());
        Engine.RunFrames(3);
        Assert.Equal(2, Bullets());
        // Each bullet is created at the gun's position.
        Assert.All(Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Bullet(Clone)"), b => Assert.Equal(new Vector3(1, 2, 3), b.transform.position));
    }

    [Fact]
    public void ItemMeshGeneratorMergesEveryItemOfOneName()
    {
        var hull = new GameObject("Hull").AddComponent<ItemMeshGenerator>();
        var gem = Gem("4");
        // Three attachments at x 0, 2 and 4 under the hull.
        var infos = Enumerable.Range(0, 3).Select(i => gem.AttachModel(hull.transform, new Vector3(2 * i, 0, 0), Quaternion.identity, Vector3.one, false)).ToArray();
        foreach (var info in infos) hull.AddItem(info.ItemName, info);
        hull.UpdateItemMesh(gem.itemName);
        MeshFilter[] Pieces() => hull.GetComponentsInChildren<MeshFilter>().Where(f => f.name.StartsWith("LMC_Piece")).ToArray();

        var piece = Assert.Single(Pieces());
        Assert.Equal(infos.Sum(i => i.filter.sharedMesh.vertexCount), piece.sharedMesh.vertexCount);
        // The merged piece spans all three, centred at 2, and holds every vertex.
        Assert.Equal(2f, piece.sharedMesh.bounds.center.x, 3);
        // The source renderers are turned off, so only the merged piece draws.
        Assert.All(infos, i => Assert.False(i.renderer.enabled));
        Assert.Same(infos[0].renderer.sharedMaterial, piece.GetComponent<MeshRenderer>().sharedMaterial);

        hull.RemoveItem(gem.itemName, infos[2]);
        hull.UpdateItemMesh(gem.itemName);
        // Without the one at 4, the centre moves to 1.
        Assert.Equal(1f, Assert.Single(Pieces()).sharedMesh.bounds.center.x, 3);
        hull.RemoveItem(gem.itemName, infos[0]);
        hull.RemoveItem(gem.itemName, infos[1]);
        hull.UpdateItemMesh(gem.itemName);
        // Removing all leaves no piece but keeps the cluster.
        Assert.Empty(Pieces());
        Assert.Single(hull.GetComponentsInChildren<ItemMeshCluster>());

        // The mesh's own offset is turned and scaled with its attachment.
        var turned = gem.AttachModel(hull.transform, Vector3.zero, Quaternion.Euler(0, 0, 90), Vector3.one * 2, false);
        // The offset (0, 1, 0), scaled by 2 and turned 90° about Z, ends at (-2, 0, 0), and the
        // mesh's own centre is carried the same way.
        turned.filter.transform.localPosition = new Vector3(0, 1, 0);
        hull.AddItem(gem.itemName, turned);
        hull.UpdateItemMesh(gem.itemName);
        var expected = turned.filter.transform.TransformPoint(turned.filter.sharedMesh.bounds.center);
        Assert.Equal(expected.x, Assert.Single(Pieces()).sharedMesh.bounds.center.x, 3);
    }

    // ---- inventory ----

    [Fact]
    public void SlotShowsARenderedModelOrTheIcon()
    {
        var inventory = InventoryScene.Build(3);
        // Each AddItem asks for slot 0, and the assertions below expect the next free slot: gem 0,
        // potion 1, empty item 2.
        inventory.AddItem(Gem("1"), 0);
        inventory.AddItem(IconItem(), 0);
        inventory.AddItem(ScriptableObject.CreateInstance<BasicItem>(), 0);
        Engine.RunFrames(20);

        var content = inventory.GetSlot(0).GetComponentInChildren<SlotContent>();
        var gui = content.GetComponentInChildren<ItemGuiAttachment>();
        Assert.Same(gui.itemcamera.targetTexture, gui.itemtexture.texture);
        // After twenty frames the item camera has rendered twice.
        Assert.Equal(2, gui.itemcamera.renderCount);
        // Layer 5 is Unity's built-in UI layer, set on every part of the GUI attachment.
        Assert.All(gui.GetComponentsInChildren<Transform>(), t => Assert.Equal(5, t.gameObject.layer));
        Assert.True(content.ItemAttachment.GetComponent<IXRATORGemstoneObject>());
        Assert.Equal("Potion 0", inventory.GetSlot(1).GetComponentInChildren<Image>().sprite.name);
        // An item with neither model nor icon does not count: the slot still reads as free.
        Assert.False(inventory.GetSlot(2).ITEM.Validate);

        inventory.RemoveAllItems();
        Engine.RunFrames(1);
        // RemoveAllItems destroys the GUI attachment once the frame has run.
        Assert.False(gui);
        Assert.All(Enumerable.Range(0, 3), i => Assert.False(inventory.GetSlot(i).ITEM.Validate));
    }

    static PointerEventData Pointer(PointerEventData.InputButton button = PointerEventData.InputButton.Left, int clicks = 1)
        => new PointerEventData { button = button, position = new Vector2(5, 5), clickCount = clicks };

    /// <summary>
    /// Calls the handlers in the order of a real drag: begin, drag, drop on the target, end. A
    /// frame follows so deferred destruction and updates finish.
    /// </summary>
    static void Drag(InventorySlot from, InventorySlot to, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
    {
        var content = from.GetComponentInChildren<SlotContent>();
        content.OnBeginDrag(Pointer(button));
        content.OnDrag(Pointer(button));
        to.OnDrop(Pointer(button));
        content.OnEndDrag(Pointer(button));
        Engine.RunFrames(1);
    }

    [Fact]
    public void DragMovesToAFreeSlotAndARefusedDropReturnsTheItem()
    {
        var inventory = InventoryScene.Build(3);
        BasicItem gem = Gem("1"), potion = IconItem();
        inventory.AddItem(gem, 0);
        inventory.AddItem(potion, 0);
        var changes = new List<string>();
        for (int i = 0; i < 3; i++) inventory.GetSlot(i)._onItemChanged += s => changes.Add(s.name);

        // The gem moves to free slot 2, slot 0 empties and plays its pickup sound, and the change
        // events come from source then target.
        Drag(inventory.GetSlot(0), inventory.GetSlot(2));
        Assert.Same(gem, inventory.GetSlot(2).ITEM);
        Assert.False(inventory.GetSlot(0).ITEM.Validate);
        Assert.True(inventory.GetSlot(0).PickUpsound.isPlaying);
        Assert.Equal(new[] { "Slot 0", "Slot 2" }, changes);

        // Slot 2 is taken, so the drop is refused and the potion returns to slot 1, with no
        // content left in the drag slot.
        Drag(inventory.GetSlot(1), inventory.GetSlot(2));
        Assert.Same(potion, inventory.GetSlot(1).ITEM);
        Assert.Same(gem, inventory.GetSlot(2).ITEM);
        Assert.Empty(inventory.GetComponentInParent<InventoryRoot>().ItemDragSlot.GetComponentsInChildren<SlotContent>());

        // A right-button drag moves nothing, and NoDragging on slot 2 blocks the next drag.
        Drag(inventory.GetSlot(1), inventory.GetSlot(0), PointerEventData.InputButton.Right);
        inventory.GetSlot(2).NoDragging = true;
        Drag(inventory.GetSlot(2), inventory.GetSlot(0));
        Assert.Same(potion, inventory.GetSlot(1).ITEM);
        Assert.Same(gem, inventory.GetSlot(2).ITEM);
        Assert.False(inventory.GetSlot(0).ITEM.Validate);

        // A drag from an empty slot keeps its content; a second drag while one is on moves nothing.
        var empty = inventory.GetSlot(0).GetComponentInChildren<SlotContent>();
        Drag(inventory.GetSlot(0), inventory.GetSlot(1));
        Assert.True(empty);
        inventory.GetSlot(2).NoDragging = false;
        var held = inventory.GetSlot(2).GetComponentInChildren<SlotContent>();
        var other = inventory.GetSlot(1).GetComponentInChildren<SlotContent>();
        held.OnBeginDrag(Pointer());
        // A second begin while one drag is on is expected to move nothing.
        other.OnBeginDrag(Pointer());
        other.OnDrag(Pointer());
        other.OnEndDrag(Pointer());
        held.OnEndDrag(Pointer());
        Engine.RunFrames(1);
        Assert.Same(potion, inventory.GetSlot(1).ITEM);
        Assert.Same(gem, inventory.GetSlot(2).ITEM);
    }

    class Panel : SlotBehaviour
    {
        public readonly List<string> Hooks = new List<string>();
        /// <summary>
        /// Each override records its hook and the slot that raised it.
        /// </summary>
        protected override void OnItemChanged(InventorySlot caller) => Hooks.Add("changed " + caller.name);
        protected override void OnRightClick(InventorySlot caller) => Hooks.Add("right " + caller.name);
        protected override void OnDoubleClick(InventorySlot caller) => Hooks.Add("double " + caller.name);
    }

    [Fact]
    public void SlotBehaviourHooksFollowItsSlotsUntilDestroyed()
    {
        var inventory = InventoryScene.Build(2);
        var panel = inventory.gameObject.AddComponent<Panel>();
        var left = new List<string>();
        inventory.GetSlot(0)._onLeftClick += s => left.Add(s.name);
        // One frame lets the panel start and hook into its slots.
        Engine.RunFrames(1);

        // Panel overrides no left-click hook, so this click reaches only the _onLeftClick
        // listener.
        inventory.GetSlot(0).OnPointerClick(Pointer());
        inventory.GetSlot(1).OnPointerClick(Pointer(clicks: 2));
        inventory.GetSlot(0).OnPointerClick(Pointer(PointerEventData.InputButton.Right));
        inventory.AddItem(IconItem(), 1);
        Assert.Equal(new[] { "double Slot 1", "right Slot 0", "changed Slot 1" }, panel.Hooks);
        Assert.Equal(new[] { "Slot 0" }, left);

        Object.DestroyImmediate(panel);
        // Once the panel is destroyed, a right click adds no entry.
        inventory.GetSlot(0).OnPointerClick(Pointer(PointerEventData.InputButton.Right));
        Assert.Equal(3, panel.Hooks.Count);
    }
}
