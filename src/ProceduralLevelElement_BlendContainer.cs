using System.Collections;
using UnityEngine;

/// <summary>
/// Holds level elements with content from other dimensions. With BlendProbability a level contains their
/// content, each piece kept with BlendFactor's probability; otherwise their pieces are all left out.
/// </summary>
public class ProceduralLevelElement_BlendContainer : MonoBehaviour, IProceduralLevelElement
{
    public float BlendProbability = 0;
    public float BlendFactor = 1;

    public IProceduralLevelElement.LevelElementClassifier Classifier { get => IProceduralLevelElement.LevelElementClassifier.Blend; }

    /// <summary>
    /// Runs before the elements below it, which the generator reaches after their container.
    /// </summary>
    public IEnumerator _Generate(ProceduralLevelGenerator generator)
    {
        float blendFactor = generator.GetRandomNumber(0f, 1f) < BlendProbability ? BlendFactor : 0;

        var blendables = GetComponentsInChildren<IProceduralLevelBlendable>();
        for (int i = 0; i < blendables.Length; i++)
        {
            blendables[i].ApplyBlending(blendFactor);
        }
        yield break;
    }

    public void _Clean()
    {
    }
}
