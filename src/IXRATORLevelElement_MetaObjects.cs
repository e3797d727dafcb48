/*
 * Level element that scatters copies of metaball prefabs under its metaball generator's root and
 * then has that generator build them. GenerateContent runs as a coroutine: it picks a piece count
 * in the density range, places each piece through PositioningAlgorithm when one is set or at a
 * random offset from this transform otherwise, instantiates and randomizes a prefab, and after a
 * fixed-update wait generates if the generator is not yet initialized. ApplyBlending thins the
 * pieces and points Generator at a shared engine.
 */
using Sollevik.Metaball;
using Sollevik.Utility;
using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns MetaBall_GameObject objects
/// </summary>

public class IXRATORLevelElement_MetaObjects : IXRATORLevelElement, IProceduralLevelBlendable
{
    public MetaballGenerator Generator;
    public System.Collections.Generic.List<MetaBall_GameObject> Prefabs;

    public PlacementManifest PlacementInfo;

    /// <summary>
    /// Reports Terrain, so neither difficulty modifier in this code changes it: they look for Blend
    /// and Spawn elements.
    /// </summary>
    public override IProceduralLevelElement.LevelElementClassifier Classifier { get => IProceduralLevelElement.LevelElementClassifier.Terrain; }

    private bool isblending = false;
    private float blendfactor = 1.0f;

    protected override IEnumerator GenerateContent(ProceduralLevelGenerator proceduralLevelGenerator)
    {
        Vector3 position = transform.position;
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;

        if (Application.isPlaying)
        {
            for (int i = 0; i < Prefabs.Count; ++i)
            {
                if (Prefabs[i])
                {
                    Prefabs[i].gameObject.SetActive(false);
                }
            }
        }


        // The cast truncates: with DensityMin 3 and DensityMax 6, a draw of 5.8 places 5 pieces,
        // and 6 pieces needs an exact draw of DensityMax.
        int density = (int)Random.Range(DensityMin, DensityMax);

        for (int i = 0; i < density; ++i)
        {
            // While blending, a slot is kept only when Random.value is at most blendfactor, so a
            // factor of 0.3 keeps about 30% of the slots.
            if (isblending && blendfactor < Random.value) continue;

            if (PositioningAlgorithm)
            {
                position = PositioningAlgorithm.CalculatePosition(this, i, density);
                // A negative-infinity x from the positioning algorithm marks a slot with no valid
                // place; that slot is skipped.
                if (float.IsNegativeInfinity(position.x))
                {
                    continue;
                }
                position += PlacementInfo._GetOffset(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                rotation = PositioningAlgorithm.CalculateRotation(this, i, density);
                rotation *= Quaternion.Euler(PlacementInfo._GetRotation(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));

                scale = PositioningAlgorithm.CalculateScale(this, i, density);
                scale.Scale(PlacementInfo._GetScale(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));

            }
            else
            {
                // Without an algorithm the piece sits at a random offset along world x and y from
                // this transform, keeping this transform's z.
                position = transform.position + new Vector3(
                    Random.Range(RangeMin, RangeMax),
                    Random.Range(VerticalMin, VerticalMax),
                    0);

                position += PlacementInfo._GetOffset(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                rotation = Quaternion.Euler(PlacementInfo._GetRotation(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));

                scale = PlacementInfo._GetScale(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
            }


            MetaBall_GameObject prefab = Prefabs[proceduralLevelGenerator.GetRandomNumber(0, Prefabs.Count)];
            if (prefab != null)
            {
                GameObject copy = CreateProceduralEntity(prefab.gameObject, Generator.MetaObjectsRoot, position, rotation, scale);
                CreatedObjects.Add(copy);

                var metaObject = copy.GetComponent<Sollevik.Metaball.MetaBall_GameObject>();
                // The copy's generator is taken from its parent chain rather than from the
                // Generator field.
                metaObject.generator = copy.GetComponentInParent<Sollevik.Metaball.MetaballGenerator>();
                metaObject.gameObject.SetActive(false);

                var randomizer = metaObject.GetComponent<ProceduralDataRandomizer>();
                if (randomizer)
                {
                    randomizer._RandomizeData();
                }

                metaObject.SetEnabled();
            }
        }

        // The generator call waits one fixed update after all pieces are placed and is skipped
        // when the generator is already initialized.
        yield return new WaitForFixedUpdate();
        if (!Generator.Initialized)
            Generator._Generate();

    }

    protected override void cleanContent()
    {
        Generator.CleanUp();

        base.cleanContent();
    }

    /// <summary>
    /// Blend settings are stored before the targeting checks, so they hold even when the element
    /// ends up deactivated; Generator changes only when a targeting component yields a metaball
    /// engine.
    /// </summary>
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
