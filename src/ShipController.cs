using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the attachments of the items placed on this ship.
/// </summary>
public class ShipController : MonoBehaviour
{
    public List<ItemAttachmentInfo> ShipInfos = new List<ItemAttachmentInfo>();

    public void AddShipInfo(ItemAttachmentInfo info)
    {
        ShipInfos.Add(info);
    }

    public void RemoveShipInfo(ItemAttachmentInfo info)
    {
        ShipInfos.Remove(info);
    }
}
