using System.Collections;

/// <summary>
/// A part of a procedural level that the ProceduralLevelGenerator runs: it generates its content from the level's
/// seeded numbers and cleans it away again.
/// </summary>
public interface IProceduralLevelElement
{
    public enum LevelElementClassifier
    {
        Terrain,
        Spawn,
        Blend
    }

    LevelElementClassifier Classifier { get; }

    /// <summary>
    /// Generates the element's content; the generator runs it as a coroutine, one element after another.
    /// </summary>
    IEnumerator _Generate(ProceduralLevelGenerator generator);

    /// <summary>
    /// Removes the content made by the last _Generate.
    /// </summary>
    void _Clean();
}
