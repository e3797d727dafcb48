using System;
using UnityEngine;

/// <summary>
/// An inventory of several pages, each a copy of PagePrefab under this transform.
/// </summary>
public class InventoryMultiPage : MonoBehaviour
{
    public Inventory PagePrefab;

    /// <summary>
    /// Raised with each new page, so that its slots can be hooked up.
    /// </summary>
    public event Action<Inventory> OnInventoryCreated;

    public Inventory CreateInventory()
    {
        Inventory page = Instantiate(PagePrefab, transform);
        OnInventoryCreated?.Invoke(page);
        return page;
    }
}
