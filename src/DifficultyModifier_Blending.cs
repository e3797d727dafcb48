using UnityEngine;

public class DifficultyModifier_Blending : MonoBehaviour, IModifierLevelElement
{
    /// <summary>
    /// Set only through Initialize, never from the inspector.
    /// </summary>
    [System.NonSerialized]
    public int Difficulty = 0;   
    
    public Vector2Int RequiredDifficultyMinMax = new Vector2Int(1, 100);
    public float BlendProbability_IncreaseMin = 1.0f;
    public float BlendProbability_IncreaseMax = 3.0f;
    public float BlendFactor_IncreaseMin = 1.0f;
    public float BlendFactor_IncreaseMax = 3.0f;
    public float BaseMapProbability = 0.05f;
    public float MapProbabilityIncreasePerDifficulty = 0.01f;
    public string Description
    {
        get
        {
            float density_increase_Min = BlendFactor_IncreaseMin * Difficulty;
            float density_increase_Max = BlendFactor_IncreaseMax * Difficulty;

            float blend_increase_Min = BlendProbability_IncreaseMin * Difficulty;
            float blend_increase_Max = BlendProbability_IncreaseMax * Difficulty;

            // Shown as percentages, so at difficulty 10 with 1 and 3 this reads 10.00% to 30.00%.
            return $"Dimension has {blend_increase_Min:F2}% to {blend_increase_Max:F2}% chance to contain content from other dimensions.\n" +
                $"Dimensions will mix with a factor between {density_increase_Min:F2}% to {density_increase_Max:F2}%";
        }
    }

    public virtual string Name { get => transform.name; }

    public void ApplyLevelModifier(ProceduralLevelGenerator generator, IProceduralLevelElement[] levelElements)
    {
        for (int j = 0; j < levelElements.Length; j++)
        {
            var level_element = levelElements[j];
            // Only blend containers are touched; other element kinds pass through unchanged.
            if (level_element.Classifier == IProceduralLevelElement.LevelElementClassifier.Blend)
            {
                var container_genericblend = level_element as ProceduralLevelElement_BlendContainer;

                if (container_genericblend == null)
                    continue;

                // Scales percent to a fraction. For example, difficulty 10 with 1 and 3 gives 0.1
                // to 0.3.
                var increaseMin = BlendProbability_IncreaseMin * Difficulty * 0.01f;
                var increaseMax = BlendProbability_IncreaseMax * Difficulty * 0.01f;
                container_genericblend.BlendProbability = UnityEngine.Random.Range(increaseMin, increaseMax);


                var increaseMin2 = BlendFactor_IncreaseMin * Difficulty * 0.01f;
                var increaseMax2 = BlendFactor_IncreaseMax * Difficulty * 0.01f;
                // Drawn separately from the probability above, from the factor's own range.
                container_genericblend.BlendFactor = UnityEngine.Random.Range(increaseMin2, increaseMax2);
            }
        }
    }

    public void Initialize(int difficulty)
    {
        Difficulty = difficulty;

        var engine = ModifierEngine.Instance;
        // Both bounds are inclusive, so difficulty 1 and 100 qualify with the defaults.
        if (Difficulty >= RequiredDifficultyMinMax.x && Difficulty <= RequiredDifficultyMinMax.y)
        {
            // Chance to appear on a map grows linearly. For example, 0.05 + 10 × 0.01 = 0.15 at
            // difficulty 10.
            engine.AddModifier(this, BaseMapProbability + Difficulty * MapProbabilityIncreasePerDifficulty);

        }
        else
        {
            // Leaving the difficulty range removes the modifier again, so Initialize can be called
            // repeatedly.
            engine.RemoveModifier(this);
        }
    }


}
