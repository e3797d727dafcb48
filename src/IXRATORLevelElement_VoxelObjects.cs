/*
 * Level element that applies copies of voxel modifier prefabs at random points along this
 * transform's local right axis. Each piece gets its own distance in RangeMin to RangeMax, a height
 * along local up, and PlacementInfo offset, rotation and scale in this transform's frame; every
 * voxel modifier in the copy is then pointed at its shared engine, randomized and applied at its
 * own position.
 */
using Sollevik.Utility;
using Sollevik.VoxelGen.Modify;
using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns VoxelModifier objects
/// </summary>
public class IXRATORLevelElement_VoxelObjects : IXRATORLevelElement, IProceduralLevelBlendable
{
    public System.Collections.Generic.List<VoxelModifier_V2> Prefabs;

    public PlacementManifest PlacementInfo;

    public override IProceduralLevelElement.LevelElementClassifier Classifier { get => IProceduralLevelElement.LevelElementClassifier.Terrain; }


    private bool isblending = false;
    private float blendfactor = 1.0f;

    protected override IEnumerator GenerateContent(ProceduralLevelGenerator proceduralLevelGenerator)
    {
        Vector3 position = transform.position;
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;

        Vector3 placementDirection = transform.rotation * Vector3.right;

        float distanceMin = RangeMin;
        float distanceMax = RangeMax;

        // The piece count comes from the level generator and is truncated to an int; unlike the
        // wall variant, distances here do not accumulate.
        int density = (int)proceduralLevelGenerator.GetRandomNumber(DensityMin, DensityMax);

        for (int i = 0; i < density; ++i)
        {
            float distance = proceduralLevelGenerator.GetRandomNumber(distanceMin, distanceMax);

            // While blending, a slot is placed only when Random.value is at most blendfactor; a
            // skipped slot does not yield.
            if (isblending && blendfactor < Random.value)
            {

            }
            else
            {
                position = transform.position + placementDirection * distance + (transform.rotation * Vector3.up) * proceduralLevelGenerator.GetRandomNumber(VerticalMin, VerticalMax);

                var offset = PlacementInfo._GetOffset(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                // The offset is rotated into this transform's frame, so PlacementInfo offsets
                // follow the element's rotation.
                position = position + transform.rotation * offset;


                var eulerAngles = PlacementInfo._GetRotation(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                var localRotation = Quaternion.Euler(eulerAngles);
                rotation = transform.rotation * localRotation;

                scale = PlacementInfo._GetScale(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);


                VoxelModifier_V2 prefab = Prefabs[proceduralLevelGenerator.GetRandomNumber(0, Prefabs.Count)];
                if (prefab != null)
                {
                    GameObject copy = CreateProceduralEntity(prefab.gameObject, transform, position, rotation, scale);
                    CreatedObjects.Add(copy);

                    // Children are included, so nested modifiers are retargeted, randomized and
                    // applied too, each at its own world position.
                    var voxelmodifierList = copy.GetComponentsInChildren<VoxelModifier_V2>();
                    for (int j = 0; j < voxelmodifierList.Length; j++)
                    {
                        var voxelModifier = voxelmodifierList[j];

                        var targeting = voxelModifier.GetComponent<IXRATORLevelEngines_Targeting>();
                        // Retargeting comes before randomizing and applying, so the modifier
                        // applies into the shared engine chosen by its Target.
                        if (targeting)
                        {
                            targeting.Apply();
                        }

                        var randomizer = voxelModifier.GetComponent<ProceduralDataRandomizer>();
                        if (randomizer)
                        {
                            randomizer._RandomizeData();
                        }

                        voxelModifier.ApplyVoxelModifier(voxelModifier.transform.position);
                    }
                }

                if (i % 1000 == 0)
                {
                    yield return new WaitForFixedUpdate();
                }
            }



        }

        yield return new WaitForFixedUpdate();

    }

    /// <summary>
    /// Only stores the blend settings for the next GenerateContent run; unlike the metaball
    /// elements, nothing is retargeted or deactivated.
    /// </summary>
    public void ApplyBlending(float blendFactor)
    {
        isblending = true;
        blendfactor = blendFactor;
    }
}
