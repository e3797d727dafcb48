/*
 * Level element that lays voxel modifier pieces in a row along this transform's local right axis
 * to form a wall. It first retargets modifiers on randomly picked prefab entries, then steps a
 * running distance forward by amounts from range over density until it passes a newly drawn length
 * in RangeMin to RangeMax or 10000 steps are taken, placing, retargeting, randomizing and applying
 * a copy at each kept step.
 */
using Sollevik.Utility;
using Sollevik.VoxelGen.Modify;
using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns VoxelModifier objects to generate walls
/// </summary>

public class IXRATORLevelElement_VoxelWall : IXRATORLevelElement, IProceduralLevelBlendable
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

        // Steps come from range over density: RangeMin 12 with DensityMin 4 gives 3 and RangeMax
        // 24 with DensityMax 6 gives 4, so roughly 3 to 8 pieces.
        float distanceMin = RangeMin / DensityMin;
        float distanceMax = RangeMax / DensityMax;

        float distance = 0f;

        // We are applying the targeting of the prefabs here, so they point at the shared engines
        for (int i = 0; i < Prefabs.Count; ++i)
        {
            // Each of the Prefabs.Count passes picks a random entry, not entry i; copies are
            // retargeted again after instantiation below.
            var prefab = Prefabs[proceduralLevelGenerator.GetRandomNumber(0, Prefabs.Count)];
            if (prefab != null)
            {
                var voxelmodifierList = prefab.GetComponentsInChildren<VoxelModifier_V2>();
                for (int j = 0; j < voxelmodifierList.Length; j++)
                {
                    var voxelModifier = voxelmodifierList[j];

                    var targeting = voxelModifier.GetComponent<IXRATORLevelEngines_Targeting>();
                    if (targeting)
                    {
                        targeting.Apply();
                    }
                }
            }
        }

        for (int i = 0; i < 10000; ++i)
        {
            distance += proceduralLevelGenerator.GetRandomNumber(distanceMin, distanceMax);

            // The end test runs before placement, so the step that passes the freshly drawn length
            // places nothing.
            if (distance > proceduralLevelGenerator.GetRandomNumber(RangeMin, RangeMax))
            {
                break;
            }

            // While blending, a step is kept only when Random.value is at most blendfactor; the
            // distance still advances on skipped steps, leaving gaps in the wall.
            if (isblending && blendfactor < Random.value)
            {

            }
            else
            {


                // Distance runs along local right and height along local up, both taken from this
                // transform's rotation.
                position = transform.position + placementDirection * distance +
                    (transform.rotation * Vector3.up) * proceduralLevelGenerator.GetRandomNumber(VerticalMin, VerticalMax);

                var offset = PlacementInfo._GetOffset(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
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

                    var voxelmodifierList = copy.GetComponentsInChildren<VoxelModifier_V2>();
                    for (int j = 0; j < voxelmodifierList.Length; j++)
                    {
                        var voxelModifier = voxelmodifierList[j];

                        var targeting = voxelModifier.GetComponent<IXRATORLevelEngines_Targeting>();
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

                // A fixed-update wait follows step 0 and every 1000th step that is kept.
                if (i % 1000 == 0)
                {
                    yield return new WaitForFixedUpdate();
                }
            }


        }

        yield return new WaitForFixedUpdate();

    }

    /// <summary>
    /// Only stores the settings, which the next GenerateContent run reads.
    /// </summary>
    public void ApplyBlending(float blendFactor)
    {
        isblending = true;
        blendfactor = blendFactor;
    }
}
