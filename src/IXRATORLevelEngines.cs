using Sollevik.Metaball;
using Sollevik.VoxelGen;
using UnityEngine;

/// <summary>
/// This singleton class holds references to the reusable voxel and metaball generator assets of the ingame level elements.
/// With this class, the prefabs can be swapped out easily with new voxel/metaball assets, by just changing one variable.
/// </summary>
public class IXRATORLevelEngines : MonoBehaviour
{
    public VoxelGeneratorMultiblock VoxelEngine_Big;
    public VoxelGeneratorMultiblock VoxelEngine_Medium;
    public VoxelGeneratorMultiblock VoxelEngine_Small;

    public MetaballGenerator MetaBallEngine_Solid;
    public MetaballGenerator MetaBallEngine_Background1;
    public MetaballGenerator MetaBallEngine_Background2;

    private static IXRATORLevelEngines instance;
    /// <summary>
    /// Lazily finds the engines object. Until one exists the lookup repeats on every access and
    /// returns null.
    /// </summary>
    public static IXRATORLevelEngines Instance
    {
        get
        {
            if (instance == null)
            {
                // FindFirstObjectByType skips inactive objects by default, so an inactive engines
                // object is not found.
                instance = FindFirstObjectByType<IXRATORLevelEngines>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        // The most recently awakened instance replaces any earlier one.
        instance = this;
    }

}
