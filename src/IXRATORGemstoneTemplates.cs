using Michsky.MUIP;
using I2.Loc;
using BayatGames.SaveGameFree;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds a collection of all gemstone prefabs. These are used to create the gemstones from the network data.
/// </summary>
public class IXRATORGemstoneTemplates : ScriptableObject
{
    /// <summary>
    /// Singleton loaded from a Resources asset named IXRATORGemstoneTemplates. Resources.Load
    /// returns null if no such asset exists, and a null result is retried on the next access.
    /// </summary>
    private static IXRATORGemstoneTemplates instance;
    public static IXRATORGemstoneTemplates Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<IXRATORGemstoneTemplates>(nameof(IXRATORGemstoneTemplates));
            }
            return instance;
        }
    }
    /// <summary>
    /// Each list is indexed by the IXRATORElement integer, so entry order must match that enum.
    /// </summary>
    public List<IXRATORGemstone> Gemstones_Round;
    public List<IXRATORGemstone> Gemstones_Princess;
    public List<IXRATORGemstone> Gemstones_Trillon;
}
