using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the modifiers registered for the coming maps with their chance to appear on a map, rolls which of them
/// are active for a map and applies those to its level elements.
/// </summary>
public class ModifierEngine : MonoBehaviour
{
    /// <summary>
    /// The modifiers active on the current map.
    /// </summary>
    [System.NonSerialized]
    public List<IModifierObjectElement> activeObjectModifiers = new List<IModifierObjectElement>();

    private readonly Dictionary<IModifierLevelElement, float> levelModifiers = new Dictionary<IModifierLevelElement, float>();

    private static ModifierEngine instance;
    public static ModifierEngine Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindFirstObjectByType<ModifierEngine>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Registers the modifier, or changes its chance when it is registered already.
    /// </summary>
    public void AddModifier(IModifierLevelElement modifier, float mapProbability)
    {
        levelModifiers[modifier] = mapProbability;
    }

    public void RemoveModifier(IModifierLevelElement modifier)
    {
        levelModifiers.Remove(modifier);
    }

    /// <summary>
    /// Rolls each registered modifier against its chance with the level's seeded numbers; the active ones are
    /// listed and applied to the level elements.
    /// </summary>
    public void ApplyLevelModifiers(ProceduralLevelGenerator generator, IProceduralLevelElement[] levelElements)
    {
        activeObjectModifiers.Clear();
        foreach (var modifier in levelModifiers)
        {
            if (generator.GetRandomNumber(0f, 1f) < modifier.Value)
            {
                activeObjectModifiers.Add(modifier.Key);
                modifier.Key.ApplyLevelModifier(generator, levelElements);
            }
        }
    }
}
