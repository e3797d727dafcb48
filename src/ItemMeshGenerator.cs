/*
 * Merges the item models on this object into one combined mesh per item name. AddItem and
 * RemoveItem keep a list of attachment infos for each name. UpdateItemMesh for a name hides each
 * model's own renderer, places its mesh in the attachment's parent space and hands all of them to
 * a LargeMeshCombiner under an _ITEMMESH child. Changes to the lists show only after
 * UpdateItemMesh runs for that name.
 */
using System.Collections.Generic;
using UnityEngine;
using Sollevik.CrystalGenerator;

public class ItemMeshGenerator : MonoBehaviour
{
    /// <summary>
    /// Each list, keyed by item name, holds the attachments that go into one combined mesh.
    /// </summary>
    public Dictionary<string, List<ItemAttachmentInfo>>  components = new Dictionary<string, List<ItemAttachmentInfo>>();
    /// <summary>
    /// There is one combiner per item name, created on the first UpdateItemMesh for it and kept
    /// afterwards.
    /// </summary>
    public Dictionary<string, Sollevik.Core.LMS.LargeMeshCombiner> combniners = new Dictionary<string, Sollevik.Core.LMS.LargeMeshCombiner>();
    public float Scale = 1;
    public void UpdateItemMesh(string target)
    {
        if (target == null)
        {
            return;
        }
        // An existing cluster child is reused, so combiners from earlier calls stay grouped under
        // it.
        ItemMeshCluster parent = GetComponentInChildren<ItemMeshCluster>();
        if (!parent)
        {
            parent = new GameObject("_ITEMMESH").AddComponent<ItemMeshCluster>();
            parent.transform.SetParent(this.transform);
            parent.transform.localPosition = Vector3.zero;
            parent.transform.localRotation = Quaternion.identity;
        }
        Sollevik.Core.LMS.LargeMeshCombiner holder = null;
        if (!combniners.ContainsKey(target))
        {
            holder = new GameObject("_" + target).AddComponent<Sollevik.Core.LMS.LargeMeshCombiner>();
            holder.MaxVertex = 6000;
            holder.transform.SetParent(parent.transform);
            holder.transform.localPosition = new Vector3();
            holder.transform.localRotation = Quaternion.identity;
            holder.transform.localScale = Vector3.one;

            combniners[target] = holder;
        }

        holder = combniners[target];

        // This throws KeyNotFoundException if neither AddItem nor RemoveItem was ever called with
        // this name.
        List<ItemAttachmentInfo> list = components[target];

        CombineInstance[] combine = new CombineInstance[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            ItemAttachmentInfo value = list[i];
            // Each info must carry a renderer and a filter, as the model branch of AttachModel
            // provides. The original renderer is hidden so the model is not drawn twice.
            value.renderer.enabled = false;
            Mesh mesh = value.filter.sharedMesh;
            Transform trans = value.filter.transform;

            // Position is the mesh's local position, scaled and turned by the attachment, plus the
            // attachment's: an unturned attachment at (1,0,0) with a mesh at (0,0.5,0) gives
            // (1,0.5,0). Parents above the attachment are not included.
            Vector3 position = value.ItemAttachment.localPosition + value.ItemAttachment.localRotation * Vector3.Scale(value.ItemAttachment.localScale, trans.localPosition);
            // Rotation and scale follow the same nesting as the position. An attachment scale of
            // (2,2,2) with a mesh scale of (1,0.5,1) gives (2,1,2).
            Quaternion rotation = value.ItemAttachment.localRotation * trans.localRotation;
            Vector3 scale = Vector3.Scale(value.ItemAttachment.localScale, trans.localScale);

            CrystalInstance instance = new CrystalInstance(mesh, position, rotation, scale);

            combine[i] = instance.GetCombineInstance();
        }

        if (list.Count > 0)
        {
            // Every mesh of one name is drawn with the first entry's material.
            Material material = list[0].renderer.sharedMaterial;

            holder.SetMaterial(material);
            holder.CombineMesh(combine, true);
        }
        else
        {
            // An empty list resets the combiner instead of combining nothing.
            holder.Reset();
        }
    }

    public void AddItem(string ItemName, ItemAttachmentInfo info)
    {
        if (ItemName == null)
        {
            return;
        }

        if (!components.ContainsKey(ItemName))
        {
            components[ItemName] = new List<ItemAttachmentInfo>();
        }

        components[ItemName].Add(info);
    }

    public void RemoveItem(string ItemName, ItemAttachmentInfo info)
    {
        if (ItemName == null)
        {
            return;
        }

        // A missing name gets an empty list here, so a later UpdateItemMesh for it resets the
        // combiner instead of throwing.
        if (!components.ContainsKey(ItemName))
        {
            components[ItemName] = new List<ItemAttachmentInfo>();
        }

        components[ItemName].Remove(info);
    }
}
