/*
 * Difficulty modifier that, when active for the current difficulty, sets a random blend
 * probability and blend factor on every blend container among the level elements. Initialize must
 * run first: it stores the difficulty that both Description and ApplyLevelModifier scale by, and
 * registers this modifier with ModifierEngine or removes it.
 */
using UnityEngine;

public class DifficultyModifier_Blending : MonoBehaviour, IModifierLevelElement
{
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
            float factor_increase_Min = BlendFactor_IncreaseMin * Difficulty;
            float factor_increase_Max = BlendFactor_IncreaseMax * Difficulty;

            float blend_increase_Min = BlendProbability_IncreaseMin * Difficulty;
            float blend_increase_Max = BlendProbability_IncreaseMax * Difficulty;

            // Shows the unscaled products as percentages; at Difficulty 10 with the default fields
            // both lines read 10.00% to 30.00%.
            return $"Dimension has {blend_increase_Min:F2}% to {blend_increase_Max:F2}% chance to contain content from other dimensions.\n" +
                $"Dimensions will mix with a factor between {factor_increase_Min:F2}% to {factor_increase_Max:F2}%";
        }
    }

    public virtual string Name { get => transform.name; }

    public void ApplyLevelModifier(ProceduralLevelGenerator generator, IProceduralLevelElement[] levelElements)
    {
        for (int j = 0; j < levelElements.Length; j++)
        {
            var level_element = levelElements[j];
            // Only elements classed as Blend that are also ProceduralLevelElement_BlendContainer
            // instances are changed; any other element is skipped.
            if (level_element.Classifier == IProceduralLevelElement.LevelElementClassifier.Blend)
            {
                var blendContainer = level_element as ProceduralLevelElement_BlendContainer;

                if (blendContainer == null)
                    continue;

                // The 0.01 turns the percent figures shown by Description into fractions:
                // Difficulty 10 with 1 and 3 gives a range of 0.1 to 0.3. At Difficulty 0 both
                // ends are 0.
                var probabilityMin = BlendProbability_IncreaseMin * Difficulty * 0.01f;
                var probabilityMax = BlendProbability_IncreaseMax * Difficulty * 0.01f;
                blendContainer.BlendProbability = UnityEngine.Random.Range(probabilityMin, probabilityMax);


                var factorMin = BlendFactor_IncreaseMin * Difficulty * 0.01f;
                var factorMax = BlendFactor_IncreaseMax * Difficulty * 0.01f;
                // Drawn separately from the probability above, from the factor's own range.
                blendContainer.BlendFactor = UnityEngine.Random.Range(factorMin, factorMax);
            }
        }
    }

    public void Initialize(int difficulty)
    {
        Difficulty = difficulty;

        var engine = ModifierEngine.Instance;
        // The range check is inclusive at both ends, so with the default 1 to 100 a difficulty of
        // 0 removes the modifier. Difficulty 10 passes 0.05 + 10 × 0.01 = 0.15.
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
