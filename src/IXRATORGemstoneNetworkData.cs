/*
 * Plain serializable record of a gemstone's NFT id and its five traits stored as integers.
 */
using BayatGames.SaveGameFree;
using Newtonsoft.Json;
using I2.Loc;
using UnityEngine;

[System.Serializable]
public class IXRATORGemstoneNetworkData
{
    public int NFTID;
    public int Color;
    public int Shape;
    public int Clarity;
    public int Cut;
    public int Carat;
}
