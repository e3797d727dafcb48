/*
 * Builds in code the gem assets: one gem model under an inactive folder, a shared preview cube,
 * and a templates asset holding an item for every shape and colour pair. Create makes the model,
 * clones it once per pair, sets the clone's shape and colour, and files the matching item in its
 * shape's list before registering the templates under the type's name. GemModel assembles the gem
 * object, its inclusion generator and a card of UI children with placeholder sprites. Token builds
 * a wallet-style attribute dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollevik.AdvancedGemShader.Inclusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// What the game's asset files hold for the gems, made by the host: one gem model prefab (with its card) a shape and
/// colour, and the templates asset in Resources. Meshes, sprites and materials are blank placeholders.
/// </summary>
public static class GemAssets
{
    /// <summary>Prefabs live under this inactive object, so they stay templates; their copies are active.</summary>
    public static Transform Folder;

    public static void Create()
    {
        Folder = new GameObject("Assets").transform;
        Folder.gameObject.SetActive(false);
        var model = GemModel();
        var preview = GameObject.CreatePrimitive(PrimitiveType.Cube);
        preview.name = "GemPreview (placeholder)";
        preview.transform.SetParent(Folder);

        var templates = ScriptableObject.CreateInstance<IXRATORGemstoneTemplates>();
        // Shapes × colours pairs: each gets its own prefab copy and item.
        foreach (IXRATORGemstoneShape shape in Enum.GetValues(typeof(IXRATORGemstoneShape)))
            foreach (IXRATORElement color in Enum.GetValues(typeof(IXRATORElement)))
            {
                // Each template's prefab is set to its shape and colour.
                var prefab = Object.Instantiate(model, Folder);
                prefab.name = $"Gem {color} {shape}";
                // The include-inactive flag is needed because the copy sits under the inactive
                // folder.
                var gem = prefab.GetComponentInChildren<IXRATORGemstoneObject>(true);
                gem.Shape = shape;
                gem.Color = color;
                var item = ScriptableObject.CreateInstance<IXRATORGemstone>();
                item.name = item.itemName = $"{color} {shape}";
                item.itemDesc = "A gem fighter";
                item.itemType = ItemType.Gemstone;
                // Every item gets ID 1.
                item.ID = 1;
                item.Color = color;
                item.Shape = shape;
                item.itemModel = prefab;
                item.Preview = preview;
                item.itemIcon = Sprites(item.itemName, 1)[0];
                (shape == IXRATORGemstoneShape.Round ? templates.Gemstones_Round
                    : shape == IXRATORGemstoneShape.Princess ? templates.Gemstones_Princess : templates.Gemstones_Trillon).Add(item);
            }
        // Registered under the type's name.
        Resources.Register(nameof(IXRATORGemstoneTemplates), templates);
    }

    static GameObject GemModel()
    {
        var root = new GameObject("GemModel");
        root.transform.SetParent(Folder);
        root.AddComponent<IXRATORGemstoneAbility>();
        // The gem object sits beside the ability, its mesh on a child.
        var body = new GameObject("Gem");
        body.transform.SetParent(root.transform);
        // Four materials, named Gem layer 0 to 3.
        body.AddComponent<MeshRenderer>().sharedMaterials = Enumerable.Range(0, 4).Select(i => new Material(Shader.Find("Gem")) { name = "Gem layer " + i }).ToArray();
        var generator = body.AddComponent<InclusionGenerator>();
        for (int i = 0; i < 5; i++) generator.AdditionalInclusion.Add(new InclusionGenerator.AdditionalInclusionSlot());
        // The fifth slot is flattened to 5 % height.
        generator.AdditionalInclusion[4].Proportions = new Vector3(1, 0.05f, 1);

        var gem = root.AddComponent<IXRATORGemstoneObject>();
        gem.GemManipulator = generator;
        gem.ShapeSettings.RoundMesh = Placeholder("Round");
        gem.ShapeSettings.PrincessMesh = Placeholder("Princess");
        gem.ShapeSettings.TrillonMesh = Placeholder("Trillon");
        gem.InclusionSettings.InclusionMaterial = new Material(Shader.Find("Gem")) { name = "Inclusions" };
        gem.InclusionSettings.CracksMaterial = new Material(Shader.Find("Gem")) { name = "Cracks" };
        // By clarity, from I to FL.
        gem.InclusionSettings.NumInclusionsMinMax = new[] { new Vector2Int(8, 12), new Vector2Int(5, 8), new Vector2Int(3, 5), new Vector2Int(1, 3), new Vector2Int(0, 0) };
        gem.InclusionSettings.NumCracksMinMax = new[] { new Vector2Int(4, 6), new Vector2Int(2, 4), new Vector2Int(1, 2), new Vector2Int(0, 1), new Vector2Int(0, 0) };
        // Cut scalings rise in y from 0.8 to 1.0 in steps of 0.05.
        gem.CutSettings.CutScalings = Enumerable.Range(0, 5).Select(i => new Vector3(1, 0.8f + 0.05f * i, 1)).ToArray();
        gem.CaratSettings.CaratScalings = new[] { 0.75f, 0.85f, 1f, 1.25f, 1.35f };

        var card = new GameObject("Card").AddComponent<IXRATORGemstoneCard>();
        card.transform.SetParent(root.transform);
        card.CardImage = UI<Image>(card, "Grading");
        card.CardGradings = Sprites("Grading", 3);
        // Three thresholds, one per grading sprite.
        card.CardGradingsThreshold = new[] { 3, 7, 12 };
        card.ShapeSettings.ShapeSymbols = Sprites("Shape", 3);
        card.ShapeSettings.ShapeSymbolImage = UI<Image>(card, "Shape");
        card.CaratSettings.CaratText = new[] { "0.75 ct", "0.9 ct", "1 ct", "1.1 ct", "1.25 ct" };
        card.CaratSettings.CaratTextDisplay = UI<TextMeshProUGUI>(card, "Carat");
        card.CutSettings.CutText = Enum.GetNames(typeof(IXRATORGemstoneCut));
        card.CutSettings.CutSymbols = Sprites("Cut", 5);
        // Symbol scales grow from 0.6 to 1.0 in steps of 0.1.
        card.CutSettings.CutSymbolsScale = Enumerable.Range(0, 5).Select(i => Vector3.one * (0.6f + 0.1f * i)).ToArray();
        card.CutSettings.CutTextDisplay = UI<TextMeshProUGUI>(card, "CutText");
        card.CutSettings.CutSymbolImage = UI<Image>(card, "CutSymbol");
        card.InclusionSettings.InclusionText = Enum.GetNames(typeof(IXRATORGemstoneClarity));
        card.InclusionSettings.InclusionSymbols_Round = Sprites("Round inclusions", 5);
        card.InclusionSettings.InclusionSymbols_Princess = Sprites("Princess inclusions", 5);
        card.InclusionSettings.InclusionSymbols_Trillon = Sprites("Trillon inclusions", 5);
        card.InclusionSettings.InclusionTextDisplay = UI<TextMeshProUGUI>(card, "Clarity");
        card.InclusionSettings.InclusionSymbolImage = UI<Image>(card, "Inclusions");
        card.ColorSettings.ColorText = Enum.GetNames(typeof(IXRATORElement));
        card.ColorSettings.ColorSymbols = Sprites("Color", 8);
        card.ColorSettings.ColorTextDisplay = UI<TextMeshProUGUI>(card, "ColorText");
        card.ColorSettings.ColorSymbolImage = UI<Image>(card, "ColorSymbol");
        gem.NFTCard = card;
        return root;
    }

    /// <summary>Wallet-style attributes of one gem token.</summary>
    public static Dictionary<string, object> Token(string color, string shape, string clarity, string cut, string carat)
        => new Dictionary<string, object>
        {
            ["attributes"] = new Dictionary<string, object> { ["Color"] = color, ["Shape"] = shape, ["Clarity"] = clarity, ["Cut"] = cut, ["Carat"] = carat }
        };

    public static Sprite[] Sprites(string name, int count)
        => Enumerable.Range(0, count).Select(i =>
        {
            // A 1×1 texture with a rect covering it and a pivot at its corner; the name carries
            // the index.
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name + " " + i;
            return sprite;
        }).ToArray();

    static UnityEngine.Mesh Placeholder(string name)
    {
        // The temporary cube is destroyed after its mesh is taken and renamed.
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        mesh.name = name + " (placeholder)";
        Object.DestroyImmediate(go);
        return mesh;
    }

    static T UI<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // Each UI element is a direct child of the given component's object.
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }
}
