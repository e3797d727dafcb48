/*
 * Rebuilds a grid of procedural gemstone previews under this object. It clears the shared mesh
 * library and destroys the active gemstone objects among its children. Then, for each of 5 carats,
 * 5 clarities and 5 cuts, it copies the reference gemstone, sets those traits, spawns the
 * procedural prefab and attaches the copy, giving 125 previews.
 */
using Michsky.MUIP;
using I2.Loc;
using BayatGames.SaveGameFree;
using UnityEngine;
using System.Collections.Generic;

public class IXRATORGemstonePallete : MonoBehaviour
{
    public List<IXRATORGemstoneObject> ProceduralGemstones;
    public IXRATORGemstoneObject ProceduralGemstoneReference;
    public IXRATORGemstone ReferenceGemstone;

    public void CreatePallette()
    {
        IXRATORGemstoneObject.ProceduralGemstoneLibrary.Clear();
        // The loops cast 0 to 4 to each enum, so each enum needs five values starting at 0.
        var clarities = 5;
        var cuts = 5;
        var carats = 5;
        foreach (var item in GetComponentsInChildren<IXRATORGemstoneObject>())
        {
            // DestroyImmediate also works in edit mode, where Destroy is not allowed.
            DestroyImmediate(item.gameObject);
        }
        for (int j = 0; j < carats; j++)
        {
            for (int k = 0; k < clarities; k++)
            {
                for (int l = 0; l < cuts; l++)
                {
                    var modelCopy = Instantiate(ReferenceGemstone);
                    modelCopy.Carat = (IXRATORGemstoneCarat)j;
                    modelCopy.Clarity = (IXRATORGemstoneClarity)k;
                    modelCopy.Cut = (IXRATORGemstoneCut)l;
                    var ability = Instantiate(ProceduralGemstoneReference.gameObject, transform).GetComponent<IXRATORGemstoneAbility>();
                    ability.Attached(modelCopy);
                    ability.transform.localRotation = Quaternion.Euler(90,0,0);
                }
            }
        }
    }
}
