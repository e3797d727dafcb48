/*
 * Drop entry that picks a gemstone from the list with the provided random source, copies it and
 * puts the copy into the ItemSlot on the same object.
 */
using Michsky.MUIP;
using I2.Loc;
using BayatGames.SaveGameFree;
using UnityEngine;
using System.Collections.Generic;

public class IXRATORGemstoneItemDrop : MonoBehaviour, IItemDropEntry
{
    public List<IXRATORGemstone> Gemstones;

    public IRNGSeedProvider Seed { get; set; }
	public IRNGStartValueProvider StartValue { get; set; }

    public void SetItem()
    {
		RNGProvider.GetRNGCredentials(Seed, StartValue, out var rng, out var start);
		ItemSlot itemSlot = GetComponent<ItemSlot>();

        var index = rng.Range(start, 0, Gemstones.Count);
        var inst = Instantiate(Gemstones[index]);
        // These traits are overwritten whatever the template held, so a dropped gem is always
        // VerySmall, Poor and I.
        inst.Carat = IXRATORGemstoneCarat.VerySmall;
        inst.Cut = IXRATORGemstoneCut.Poor;
        inst.Clarity = IXRATORGemstoneClarity.I;
        itemSlot.Item = inst;
    }
}
