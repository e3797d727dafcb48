/*
 * When an item is attached, rebuilds the child gemstone model from the gem's NFT id, cut, clarity
 * and carat. It then passes the carat, cut and clarity enum values as SIZE, DAMAGE and CLARITY in
 * one blackboard to every IProceduralAbility found in its children, inactive ones included.
 */
using Michsky.MUIP;
using I2.Loc;
using BayatGames.SaveGameFree;
using System.Collections.Generic;
using UnityEngine;

public class IXRATORGemstoneAbility : MonoBehaviour, IItemAttachmentObject
{
    [HideInInspector]
    IXRATORGemstoneObject GemstoneModel;
    public void Attached(BasicItem item)
    {
        // The model lookup runs only on the first attach and is reused after that.
        if (!GemstoneModel)
        {
            GemstoneModel = GetComponentInChildren<IXRATORGemstoneObject>(true);
        }
        var gem = item.DownCast<IXRATORGemstone>();
        GemstoneModel.InitialSeed = gem.NFTID;
        GemstoneModel.Cut = gem.Cut;
        GemstoneModel.Clarity = gem.Clarity;
        GemstoneModel.Carat = gem.Carat;
        GemstoneModel.GenerateGemstone();
        var sizeBoost = (int)gem.Carat;
        var damageBoost = (int)gem.Cut;
        var defenseBoost = (int)gem.Clarity;
        Dictionary<string, float> blackboard = new Dictionary<string, float>();

        blackboard["SIZE"] = sizeBoost;
        blackboard["DAMAGE"] = damageBoost;
        blackboard["CLARITY"] = defenseBoost;
        var modifiers = GetComponentsInChildren<IProceduralAbility>(true);

        foreach (var modifier in modifiers)
        {
            modifier.ModifyAbility(blackboard);
        }
    }
}
