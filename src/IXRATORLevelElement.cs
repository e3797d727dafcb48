using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the level elements that place copies of their prefabs: how many (density), how far along the element
/// (range) and how high (vertical), optionally through a positioning algorithm. The copies are kept so that
/// cleanContent can remove them again.
/// </summary>
public abstract class IXRATORLevelElement : MonoBehaviour, IProceduralLevelElement
{
    public float DensityMin;
    public float DensityMax;
    public float RangeMin;
    public float RangeMax;
    public float VerticalMin;
    public float VerticalMax;

    public ProceduralPositioningAlgorithm PositioningAlgorithm;

    /// <summary>
    /// A deactivated element generates nothing.
    /// </summary>
    public bool Deactivated = false;

    [System.NonSerialized]
    public List<GameObject> CreatedObjects = new List<GameObject>();

    public abstract IProceduralLevelElement.LevelElementClassifier Classifier { get; }

    public IEnumerator _Generate(ProceduralLevelGenerator generator)
    {
        if (!Deactivated)
            yield return GenerateContent(generator);
    }

    public void _Clean()
    {
        cleanContent();
    }

    protected abstract IEnumerator GenerateContent(ProceduralLevelGenerator proceduralLevelGenerator);

    /// <summary>
    /// Destroys the copies this element made. DestroyImmediate is used so that a level generated right after
    /// does not find them.
    /// </summary>
    protected virtual void cleanContent()
    {
        for (int i = 0; i < CreatedObjects.Count; i++)
        {
            if (CreatedObjects[i])
                DestroyImmediate(CreatedObjects[i]);
        }
        CreatedObjects.Clear();
    }

    /// <summary>
    /// Places a copy of prefab under parent at the world position and rotation, with the given local scale.
    /// </summary>
    public GameObject CreateProceduralEntity(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        GameObject entity = Instantiate(prefab, position, rotation, parent);
        entity.transform.localScale = scale;
        return entity;
    }

    /// <summary>
    /// The GameObjects of the element's Prefabs list, whatever component type the element lists them by.
    /// </summary>
    public List<GameObject> GetPrefabs()
    {
        var prefabs = new List<GameObject>();
        var field = GetType().GetField("Prefabs");
        if (field != null && field.GetValue(this) is IEnumerable list)
        {
            foreach (Component prefab in list)
                prefabs.Add(prefab ? prefab.gameObject : null);
        }
        return prefabs;
    }
}
