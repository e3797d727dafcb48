/*
 * Difficulty modifier that widens the density range of spawn elements, optionally only those whose
 * prefab list holds an object of a required classifier. Initialize stores the difficulty and
 * registers or removes the modifier with ModifierEngine; ApplyLevelModifier then adds
 * difficulty-scaled amounts to each matching element's DensityMin and DensityMax.
 */
using UnityEngine;

public class DifficultyModifier_IncreaseSpawns : MonoBehaviour, IModifierLevelElement
{
    [System.NonSerialized]
    public int Difficulty = 0;   
    
    public Vector2Int RequiredDifficultyMinMax = new Vector2Int(1, 100);

    public GameobjectData.ObjectClassifier RequiredObjectClassifier;

    public float DensityIncrease_Min = 1.0f;
    public float DensityIncrease_Max = 3.0f;
    public float BaseMapProbability = 0.05f;
    public float MapProbabilityIncreasePerDifficulty = 0.01f;
    public string Description
    {
        get
        {
            float increaseMin = DensityIncrease_Min * Difficulty;
            float increaseMax = DensityIncrease_Max * Difficulty;
            // A classifier of None means any spawner matches, so the text leaves out the object
            // type.
            if (RequiredObjectClassifier != GameobjectData.ObjectClassifier.None)
            {
                return $"Increased spawn rate of generators spawning {RequiredObjectClassifier} by {increaseMin:F2}% to {increaseMax:F2}%";
            }

            return $"Increased spawn rate of generators by {increaseMin:F2}% to {increaseMax:F2}%";
        }
    }

    public virtual string Name { get => transform.name; }

    public void ApplyLevelModifier(ProceduralLevelGenerator generator, IProceduralLevelElement[] levelElements)
    {
        for (int j = 0; j < levelElements.Length; j++)
        {
            var level_element = levelElements[j];
            var container_level = level_element as IXRATORLevelElement;
            // Elements that are not IXRATORLevelElement, or not classed as Spawn, are left alone;
            // elements with an empty prefab list are skipped too.
            if (container_level != null && container_level.Classifier == IProceduralLevelElement.LevelElementClassifier.Spawn)
            {
                var prefabList = container_level.GetPrefabs();

                if (prefabList.Count == 0)
                    continue;

                // With None required every spawner matches at once; otherwise one prefab carrying
                // a GameobjectData of the required classifier is enough, and null entries or
                // prefabs without that component are passed over.
                bool correctObjectType = this.RequiredObjectClassifier == GameobjectData.ObjectClassifier.None;

                for (int i = 0; i < prefabList.Count; i++)
                {
                    GameobjectData objectData;
                    if (prefabList[i] != null && prefabList[i].TryGetComponent<GameobjectData>(out objectData))
                    {
                        if (objectData.Classifier == this.RequiredObjectClassifier)
                        {
                            correctObjectType = true;
                            break;
                        }
                    }
                }

                // The amounts are added as raw density units: Difficulty 3 with the defaults 1 and
                // 3 raises DensityMin by 3 and DensityMax by 9.
                if (correctObjectType)
                {
                    // Handling the Density Variables
                    container_level.DensityMin += DensityIncrease_Min * Difficulty;
                    container_level.DensityMax += DensityIncrease_Max * Difficulty;
                }
            }
        }
    }


    public void Initialize(int difficulty)
    {
        Difficulty = difficulty;

        var engine = ModifierEngine.Instance;
        // Same inclusive range check as the blending modifier; the value passed is
        // BaseMapProbability + Difficulty × MapProbabilityIncreasePerDifficulty.
        if (Difficulty >= RequiredDifficultyMinMax.x && Difficulty <= RequiredDifficultyMinMax.y)
        {
            engine.AddModifier(this, BaseMapProbability + Difficulty * MapProbabilityIncreasePerDifficulty);

        }
        else
        {
            engine.RemoveModifier(this);
        }
    }
}
