/*
 * Level element that lays metaball pieces in a row along world x from this transform to form a
 * wall, then has its metaball generator build them. Each step advances a running distance by a
 * random amount derived from range over density, and the row ends once that distance passes a
 * newly drawn length in RangeMin to RangeMax, or after 10000 steps. Blending thins pieces and
 * retargets Generator as in the scattered metaball element.
 */
using Sollevik.Metaball;
using Sollevik.Utility;
using System.Collections;
using UnityEngine;
/// <summary>
/// Spawns MetaBall_GameObject objects to generate walls
/// </summary>

public class IXRATORLevelElement_MetaWall : IXRATORLevelElement, IProceduralLevelBlendable
{
    public MetaballGenerator Generator;
    public System.Collections.Generic.List<MetaBall_GameObject> Prefabs;

    public PlacementManifest PlacementInfo;

    public override IProceduralLevelElement.LevelElementClassifier Classifier { get => IProceduralLevelElement.LevelElementClassifier.Terrain; }

    private bool isblending = false;
    private float blendfactor = 1.0f;

    protected override IEnumerator GenerateContent(ProceduralLevelGenerator proceduralLevelGenerator)
    {
        Vector3 position = transform.position;
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;

        // Step sizes come from range over density: RangeMin 10 with DensityMin 5 and RangeMax 20
        // with DensityMax 10 both give steps of 2, so about 5 to 10 pieces fit.
        var distanceMin = RangeMin / DensityMin;
        var distanceMax = RangeMax / DensityMax;

        var distance = 0.0f;


        if (UnityEngine.Application.isPlaying)
        {
            for (int i = 0; i < Prefabs.Count; ++i)
            {
                if (Prefabs[i])
                {
                    Prefabs[i].gameObject.SetActive(false);
                }
            }
        }

        // The 10000 bound caps the steps if the running distance never passes the end length.
        for (int i = 0; i < 10000; ++i)
        {
            distance += proceduralLevelGenerator.GetRandomNumber(distanceMin, distanceMax);

            // A skipped piece does not yield, but it tests the end distance below as a kept one does.
            if (isblending && blendfactor < Random.value)
            {

            }
            else
            {


                // Pieces run along world right and up, not along this transform's rotation, and
                // rotation and scale come from PlacementInfo alone.
                position = transform.position + UnityEngine.Vector3.right * distance + UnityEngine.Vector3.up * proceduralLevelGenerator.GetRandomNumber(VerticalMin, VerticalMax);
                position += PlacementInfo._GetOffset(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                rotation = Quaternion.Euler(PlacementInfo._GetRotation(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));

                scale = PlacementInfo._GetScale(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);


                MetaBall_GameObject prefab = Prefabs[proceduralLevelGenerator.GetRandomNumber(0, Prefabs.Count)];
                if (prefab != null)
                {
                    GameObject copy = CreateProceduralEntity(prefab.gameObject, Generator.MetaObjectsRoot, position, rotation, scale);
                    CreatedObjects.Add(copy);

                    MetaBall_GameObject metaObject = copy.GetComponent<Sollevik.Metaball.MetaBall_GameObject>();
                    metaObject.generator = copy.GetComponentInParent<Sollevik.Metaball.MetaballGenerator>();
                    metaObject.gameObject.SetActive(false);

                    ProceduralDataRandomizer randomizer = metaObject.GetComponent<ProceduralDataRandomizer>();
                    if (randomizer)
                    {
                        randomizer._RandomizeData();
                    }

                    metaObject.SetEnabled();
                }


                // The coroutine waits a fixed update after step 0 and every 1000th step, counted
                // over all steps, so long walls are spread over several fixed updates.
                if (i % 1000 == 0)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            // The end length is redrawn on every step, so the wall stops at the first step whose
            // running distance beats that step's draw; the piece for that step is already placed.
            if (distance > proceduralLevelGenerator.GetRandomNumber(RangeMin, RangeMax))
            {
                break;
            }


        }

        yield return new WaitForFixedUpdate();
        if (!Generator.Initialized)
            Generator._Generate();

    }

    protected override void cleanContent()
    {
        Generator.CleanUp();

        base.cleanContent();
    }

    public void ApplyBlending(float blendFactor)
    {
        isblending = true;
        blendfactor = blendFactor;

        var targeting = GetComponent<IXRATORLevelEngines_Targeting>();
        if (targeting == null)
        {
            Deactivated = true;
            return;
        }

        var generator = targeting.GetMetaballGenerator();

        if (generator == null)
        {
            Deactivated = true;
            return;
        }

        Generator = generator;
    }
}
