using System.Collections;
using UnityEngine;

/// <summary>
/// Generates a level from its seed: the level elements below it clean their earlier content, the active
/// difficulty modifiers change them, and then each element generates its content in turn. The same seed gives
/// the same level.
/// </summary>
public class ProceduralLevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Set by the lobby before Initialize.
    /// </summary>
    public string Seed = "";

    /// <summary>
    /// True once every element has generated the level of the last Initialize.
    /// </summary>
    public bool IsFinished { get; private set; }

    private System.Random random = new System.Random(0);

    public void Initialize()
    {
        IsFinished = false;
        // A stable hash of the seed text: string.GetHashCode differs between runs.
        int seed = 0;
        for (int i = 0; i < Seed.Length; i++)
            seed = seed * 31 + Seed[i];

        random = new System.Random(seed);
        // The elements also draw from UnityEngine.Random, so it starts from the seed too.
        Random.InitState(seed);

        var elements = GetComponentsInChildren<IProceduralLevelElement>();
        for (int i = 0; i < elements.Length; i++)
            elements[i]._Clean();

        if (ModifierEngine.Instance != null)
            ModifierEngine.Instance.ApplyLevelModifiers(this, elements);

        StartCoroutine(generateLevel(elements));
    }

    private IEnumerator generateLevel(IProceduralLevelElement[] elements)
    {
        for (int i = 0; i < elements.Length; i++)
            yield return elements[i]._Generate(this);
        IsFinished = true;
    }

    /// <summary>
    /// A seeded number from min (inclusive) to maxExclusive.
    /// </summary>
    public int GetRandomNumber(int min, int maxExclusive)
    {
        return random.Next(min, maxExclusive);
    }

    /// <summary>
    /// A seeded number from min to max.
    /// </summary>
    public float GetRandomNumber(float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}
