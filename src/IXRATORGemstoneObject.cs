/*
 * Builds a visible gemstone from its traits using an inclusion generator. GenerateGemstone seeds
 * Unity's global random generator with InitialSeed and chooses the base mesh by shape. It adds a
 * clarity-dependent number of inclusions and cracks, sets the renderer's materials and scales the
 * transform by cut and carat. It then updates an attached card if one is set, and finally restores
 * the previous random state. The inclusion and crack counts picked here therefore depend only on
 * InitialSeed and clarity.
 */
using Michsky.MUIP;
using I2.Loc;
using BayatGames.SaveGameFree;
using Sollevik.AdvancedGemShader.Inclusion;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Provides the ability to create a sparkling visible gemstone
/// </summary>
public class IXRATORGemstoneObject : MonoBehaviour
{
    public InclusionGenerator GemManipulator;
    [HeaderAttribute("Preview")]
    public bool EnablePreview;
    public int InitialSeed = 0;
    public IXRATORElement Color;
    public IXRATORGemstoneShape Shape;
    public IXRATORGemstoneClarity Clarity;
    public IXRATORGemstoneCut Cut;
    public IXRATORGemstoneCarat Carat;
    /// <summary>
    /// Static, so every instance shares it; CreatePallette clears it.
    /// </summary>
    public static Dictionary<string, Mesh> ProceduralGemstoneLibrary = new Dictionary<string, Mesh>();

    public IXRATORShapeInformation ShapeSettings;
    public IXRATORInclusionInformation InclusionSettings;
    public IXRATORCutInformation CutSettings;
    public IXRATORCaratInformation CaratSettings;

    public IXRATORGemstoneCard NFTCard;

    private void OnValidate()
    {
        if (EnablePreview)
        {
            GenerateGemstone();
        }
    }

    [System.Serializable]
    public class IXRATORInclusionInformation
    {
        public Material InclusionMaterial;
        public Material CracksMaterial;
        /// <summary>
        /// Indexed by clarity; x and y are the bounds passed to Random.Range.
        /// </summary>
        public Vector2Int[] NumInclusionsMinMax;
        public Vector2Int[] NumCracksMinMax;
    }

    [System.Serializable]
    public class IXRATORCutInformation
    {
        /// <summary>
        /// One scale vector per cut, multiplied by the carat factor in GenerateGemstone.
        /// </summary>
        public Vector3[] CutScalings;
    }

    [System.Serializable]
    public class IXRATORCaratInformation
    {
        public float[] CaratScalings;
    }

    [System.Serializable]
    public class IXRATORShapeInformation
    {
        public Mesh RoundMesh;
        public Mesh PrincessMesh;
        public Mesh TrillonMesh;
    }


    public void GenerateGemstone()
    {
        GemManipulator.Reset(false);

        // Store the current random state so it can be restored afterwards.
        Random.State oldState = Random.state;

        // Seed the generator so the result only depends on the seed.
        Random.InitState(InitialSeed);

        switch (Shape)
        {
            case IXRATORGemstoneShape.Round:
                GemManipulator._OriginalMesh = ShapeSettings.RoundMesh;
                break;
            case IXRATORGemstoneShape.Princess:
                GemManipulator._OriginalMesh = ShapeSettings.PrincessMesh;
                break;
            case IXRATORGemstoneShape.Trillon:
                GemManipulator._OriginalMesh = ShapeSettings.TrillonMesh;
                break;
        }

        // Integer Random.Range excludes y, so (2, 5) gives 2, 3 or 4.
        var minMaxIncl = InclusionSettings.NumInclusionsMinMax[(int)Clarity];
        var randomNumInclusions = Random.Range(minMaxIncl.x, minMaxIncl.y);
        GemManipulator.AdditionalInclusion[3].NumInclusions = 0;
        // Adds one inclusion to group 3 per call until the target is reached. Because the check
        // follows the add, at least one is added even for a target of 0, and the 10000 cap ends
        // the loop if calls stop raising the count.
        for (int i = 0; i < 10000; i++)
        {
            //Extra Inclusions
            GemManipulator.AddAdditionalInclusion(3);

            if (GemManipulator.AdditionalInclusion[3].NumInclusions >= randomNumInclusions)
                break;
        }

        var minMaxCracks = InclusionSettings.NumCracksMinMax[(int)Clarity];
        var randomNumCracks = Random.Range(minMaxCracks.x, minMaxCracks.y);
        // Same scheme as above, applied to the crack group 4.
        GemManipulator.AdditionalInclusion[4].NumInclusions = 0;
        for (int i = 0; i < 10000; i++)
        {
            //Cracks
            GemManipulator.AddAdditionalInclusion(4);

            if (GemManipulator.AdditionalInclusion[4].NumInclusions >= randomNumCracks)
                break;
        }

        // Groups 0, 1 and 2 get exactly one add each, whatever the clarity.
        GemManipulator.AddAdditionalInclusion(0);

        GemManipulator.AddAdditionalInclusion(1);

        GemManipulator.AddAdditionalInclusion(2);

        // FL keeps only the first four materials, which drops the inclusion and crack materials.
        // Every other clarity appends them as the fifth and sixth, so the renderer must already
        // hold at least four materials.
        if (Clarity == IXRATORGemstoneClarity.FL)
        {
            MeshRenderer mr = GemManipulator.GetComponent<MeshRenderer>();
            mr.sharedMaterials = new Material[] { mr.sharedMaterials[0], mr.sharedMaterials[1], mr.sharedMaterials[2], mr.sharedMaterials[3] };
        }
        else
        {
            MeshRenderer mr = GemManipulator.GetComponent<MeshRenderer>();
            mr.sharedMaterials = new Material[] { mr.sharedMaterials[0], mr.sharedMaterials[1], mr.sharedMaterials[2], mr.sharedMaterials[3], InclusionSettings.InclusionMaterial, InclusionSettings.CracksMaterial };
        }

        var cutscaling = CutSettings.CutScalings[(int)Cut];
        var caratscaling = CaratSettings.CaratScalings[(int)Carat];

        // A Vector3 times a float: cut scaling (1, 0.8, 1) with carat scaling 1.25 gives (1.25, 1,
        // 1.25).
        GemManipulator.transform.localScale = cutscaling * caratscaling;

        if (NFTCard)
        {
            NFTCard.Color = Color;
            NFTCard.Carat = Carat;
            NFTCard.Cut = Cut;
            NFTCard.Clarity = Clarity;
            NFTCard.Shape = Shape;
            NFTCard.PreviewGemstone();
        }

        // Restoring the state last keeps this method from shifting the random sequence that other
        // code sees.
        Random.state = oldState;
    }

    /// <summary>
    /// Fixed size factors per carat, independent of CaratSettings; any value outside the five cases
    /// returns 1.
    /// </summary>
    public float GetCaratSize()
    {
        switch (Carat)
        {
            case IXRATORGemstoneCarat.VeryBig:
                return 1.35f;
            case IXRATORGemstoneCarat.Big:
                return 1.25f;
            case IXRATORGemstoneCarat.Medium:
                return 1f;
            case IXRATORGemstoneCarat.Small:
                return 0.85f;
            case IXRATORGemstoneCarat.VerySmall:
                return 0.75f;
        }
        return 1f;
    }
}
