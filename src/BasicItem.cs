/*
 * Defines an item as a ScriptableObject asset and the ways it is shown in the scene and the
 * inventory. Serialize writes only the item's runtime type name as JSON. Deserialize resolves that
 * name by reflection, builds the object through the overridable CreateInstanceForDeserialize, then
 * lets InternalDeserialize read type-specific keys. The attach methods put a model, a preview
 * prefab or an icon under a transform and describe the result as an ItemAttachmentInfo.
 * AttachModelOnGui renders the model once into a texture for a UI slot. Empty slots hold a shared
 * per-type null object whose Validate is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Please just inherit from this, so you can save it easily if you make new item types.
/// </summary>
public class BasicItem : ScriptableObject
{
    /// <summary>
    /// itemName is passed into every ItemAttachmentInfo and the tooltip, and each itemEff entry
    /// becomes its own tooltip line in CreateTooltipInformation.
    /// </summary>
    public string itemName, itemDesc;
    public string[] itemEff;

    public string MItemName, MItemDesc, MItemEff;
    [Space(10f)]
    [Space(10f)]
    public string itemIdentifier;
    public ItemType itemType;
    public Sprite itemIcon;
    public GameObject itemModel, Preview;

    /// <summary>
    /// Together with itemType, ID decides whether Compare treats two items as equal.
    /// </summary>
    [HideInInspector]
    public int ID;
    /// <summary>
    /// AttachModelOnGui applies itemModelUI_rotation as Euler angles in degrees to the model shown
    /// in a UI slot.
    /// </summary>
    public Vector3 itemModel_rotation = new Vector3(0, 3, 3), itemModelUI_rotation = new Vector3(0, 3, 3);
    /// <summary>
    /// This is the local Y offset of the snapshot camera in AttachModelOnGui. The camera looks
    /// along +Y, so the default -1 puts it one unit below the model it faces, inside its 0.01 to 20
    /// clip range.
    /// </summary>
    public float UICamDistance = -1;
    //Serializes this item to JSON if it was not json overriden by another class
    public virtual string Serialize()
    {
        // The only key written is the one Deserialize looks up, so an override that drops
        // "itemType" makes Deserialize return the null object.
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("itemType", GetType().AssemblyQualifiedName);
        return JsonConvert.SerializeObject(dic);
    }

    //This functions purpose is:
    // - Instanciate your item
    // - Assign the internal fields
    protected virtual BasicItem CreateInstanceForDeserialize(Dictionary<string, object> json)
    {
        // Deserialize calls this on its throwaway instance and destroys that instance afterwards.
        // Here Instantiate returns a separate copy with the type's default field values. An
        // override must also return a new object rather than this.
        return Instantiate(this);
    }
    //Use this for the deserialization of ItemType specific variables
    protected virtual void InternalDeserialize(Dictionary<string, object> json)
    {

    }

    /// <summary>
    /// Returns NullObject and logs an error in three cases: the itemType key is missing, the name
    /// resolves to no type, or the type does not derive from BasicItem. Any exception, such as from
    /// malformed JSON, a JSON null, or a throwing override, is also logged and yields NullObject.
    /// </summary>
    public static BasicItem Deserialize(string data)
    {
        try
        {
            Dictionary<string, object> json = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            if (!json.TryGetValue("itemType", out object typeNameObj))
            {
                Debug.LogError("Deserialize failed: itemType missing.");
                return NullObject;
            }

            string typeName = typeNameObj.ToString();
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                Debug.LogError("Deserialize failed: Type '" + typeName + "' not found.");
                return NullObject;
            }

            if (!typeof(BasicItem).IsAssignableFrom(type))
            {
                Debug.LogError("Deserialize failed: " + typeName + " is not a BasicItem.");
                return NullObject;
            }

            // The temporary of the resolved type exists only so that the subclass's own virtual
            // factory and reader run.
            BasicItem baseInstance = CreateInstance(type) as BasicItem;
            BasicItem result = baseInstance.CreateInstanceForDeserialize(json);
            result.InternalDeserialize(json);

            // DestroyImmediate removes the temporary at once and, unlike Destroy, also works
            // outside play mode.
            DestroyImmediate(baseInstance);

            return result;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return NullObject;
        }
    }

    /// <summary>
    /// Replaces the ItemAttachment-marked objects under target. It uses this item's model, or a
    /// sprite of its icon when there is no model or target is inactive. With neither, the returned
    /// info has no mesh parts and a null transform.
    /// </summary>
    public ItemAttachmentInfo AttachModel(Transform target)
    {
        ItemAttachment[] attachments = target.GetComponentsInChildren<ItemAttachment>();

        for (int i = attachments.Length - 1; i >= 0; i--)
        {
            // Destroy waits until the end of the frame and is only allowed in play mode, so in the
            // editor the old attachments are removed at once.
            if (Application.isPlaying)
                Destroy(attachments[i].gameObject);
            else
                DestroyImmediate(attachments[i].gameObject);
        }

        // An inactive target skips the model even when one is set. An item with both a model and
        // an icon therefore gets a sprite there, and one with only a model gets nothing.
        if (itemModel && target.gameObject.activeInHierarchy)
        {
            GameObject holder = Instantiate(itemModel, target.position, itemModel.transform.rotation);
            // Later calls to any attach method search for this marker to find old attachments and
            // remove them.
            holder.AddComponent<ItemAttachment>();
            // Parenting without keeping the world position, then resetting the local transform,
            // places the model at target's origin with target's rotation and scale.
            holder.transform.SetParent(target, false);

            holder.transform.localScale = new Vector3(1, 1, 1);
            holder.transform.localRotation = Quaternion.Euler(0, 0, 0);
            holder.transform.localPosition = Vector3.zero;

            IItemAttachmentObject[] components = holder.GetComponentsInChildren<IItemAttachmentObject>();
            // Components inside the model that implement IItemAttachmentObject are told which item
            // they now belong to.
            foreach (IItemAttachmentObject component in components)
            {
                component.Attached(this);
            }

            // Only the first MeshFilter and MeshRenderer found in the model are reported, and
            // ItemMeshGenerator relies on both being present.
            return new ItemAttachmentInfo(itemName, target, holder.GetComponentInChildren<MeshFilter>(), holder.GetComponentInChildren<MeshRenderer>(), holder.transform);
        }
        else if (itemIcon)
        {
            GameObject holder = new GameObject("ItemAttachment");
            holder.AddComponent<ItemAttachment>();
            holder.transform.SetParent(target, false);

            holder.transform.localScale = new Vector3(1, 1, 1);
            holder.transform.localRotation = Quaternion.Euler(0, 0, 0);
            holder.transform.localPosition = Vector3.zero;

            holder.AddComponent<SpriteRenderer>().sprite = itemIcon;
            return new ItemAttachmentInfo(itemName, target, null, null, holder.transform);
        }

        return new ItemAttachmentInfo(itemName, target, null, null, null);
    }

    /// <summary>
    /// Works like the other AttachModel, with two differences. The caller gives the local position,
    /// rotation and scale. Old attachments are removed only when destroyprevious is true, and then
    /// always immediately.
    /// </summary>
    public ItemAttachmentInfo AttachModel(Transform target, Vector3 position, Quaternion rotation, Vector3 scale, bool destroyprevious)
    {
        if (destroyprevious)
        {
            ItemAttachment[] attachments = target.GetComponentsInChildren<ItemAttachment>();

            for (int i = attachments.Length - 1; i >= 0; i--)
            {
                DestroyImmediate(attachments[i].gameObject);
            }
        }

        if (itemModel && target.gameObject.activeInHierarchy)
        {
            GameObject holder = Instantiate(itemModel, target.position, itemModel.transform.rotation);
            holder.AddComponent<ItemAttachment>();
            holder.transform.SetParent(target, false);

            holder.transform.localScale = scale;
            holder.transform.localRotation = rotation;
            holder.transform.localPosition = position;

            IItemAttachmentObject[] components = holder.GetComponentsInChildren<IItemAttachmentObject>();
            foreach (IItemAttachmentObject component in components)
            {
                component.Attached(this);
            }

            return new ItemAttachmentInfo(itemName, target, holder.GetComponentInChildren<MeshFilter>(), holder.GetComponentInChildren<MeshRenderer>(), holder.transform);
        }
        else if (itemIcon)
        {
            GameObject holder = new GameObject("ItemAttachment");
            holder.AddComponent<ItemAttachment>();
            holder.transform.SetParent(target, false);

            holder.transform.localScale = scale;
            holder.transform.localRotation = rotation;
            holder.transform.localPosition = position;

            holder.AddComponent<SpriteRenderer>().sprite = itemIcon;
            return new ItemAttachmentInfo(itemName, target, null, null, holder.transform);
        }

        return new ItemAttachmentInfo(itemName, target, null, null, null);
    }

    /// <summary>
    /// Like AttachModel but uses the Preview prefab, with no icon fallback and no
    /// IItemAttachmentObject notification. Old attachments go at once, so a preview rebuilt every
    /// frame leaves a single copy.
    /// </summary>
    public ItemAttachmentInfo AttachPreviewModel(Transform target)
    {
        ItemAttachment[] attachments = target.GetComponentsInChildren<ItemAttachment>();

        for (int i = attachments.Length - 1; i >= 0; i--)
        {
            DestroyImmediate(attachments[i].gameObject);
        }

        if (Preview && target.gameObject.activeInHierarchy)
        {
            GameObject holder = Instantiate(Preview, target.position, Preview.transform.rotation);
            holder.AddComponent<ItemAttachment>();
            holder.transform.SetParent(target, false);

            holder.transform.localScale = new Vector3(1, 1, 1);
            holder.transform.localRotation = Quaternion.Euler(0, 0, 0);
            holder.transform.localPosition = Vector3.zero;

            return new ItemAttachmentInfo(itemName, target, holder.GetComponentInChildren<MeshFilter>(), holder.GetComponentInChildren<MeshRenderer>(), holder.transform);
        }

        return new ItemAttachmentInfo(itemName, target, null, null, null);
    }

    /// <summary>
    /// This is the positioned preview overload. With destroyprevious false, earlier previews stay
    /// beside the new one.
    /// </summary>
    public ItemAttachmentInfo AttachPreviewModel(Transform target, Vector3 localPosition, Quaternion localRotation, Vector3 localScale, bool destroyprevious)
    {
        if (destroyprevious)
        {
            ItemAttachment[] attachments = target.GetComponentsInChildren<ItemAttachment>();

            for (int i = attachments.Length - 1; i >= 0; i--)
            {
                DestroyImmediate(attachments[i].gameObject);
            }
        }

        if (Preview && target.gameObject.activeInHierarchy)
        {
            GameObject holder = Instantiate(Preview, target.position, Preview.transform.rotation);
            holder.AddComponent<ItemAttachment>();
            holder.transform.SetParent(target, false);

            holder.transform.localScale = localScale;
            holder.transform.localRotation = localRotation;
            holder.transform.localPosition = localPosition;


            return new ItemAttachmentInfo(itemName, target, holder.GetComponentInChildren<MeshFilter>(), holder.GetComponentInChildren<MeshRenderer>(), holder.transform);
        }

        return new ItemAttachmentInfo(itemName, target, null, null, null);
    }

    /// <summary>
    /// Rebuilds a UI slot: it clears target's children and Image sprite, adds a Holder fitted to
    /// the parent's aspect, then shows a one-time render of the model or the icon. Returns false
    /// when the item has neither, leaving an empty Holder. The model path needs a SlotContent on
    /// target, and both paths need an InventoryRoot above it.
    /// </summary>
    public bool AttachModelOnGui(Transform target)
    {
        //DESTROY
        for (int i = target.childCount - 1; i >= 0; i--)
        {
            // Destroy waits until the end of the frame, so the old children still exist while the
            // new Holder is built beside them.
            Destroy(target.GetChild(i).gameObject);
        }

        if (target.GetComponent<Image>())
        {
            target.GetComponent<Image>().sprite = null;
        }

        //CREATE
        GameObject Clip = new GameObject("Holder");
        Clip.transform.SetParent(target.transform);
        Clip.transform.localPosition = new Vector3();

        Clip.AddComponent<AspectRatioFitter>();
        Clip.GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.FitInParent;

        Clip.transform.localScale = Vector3.one;
        Clip.transform.localRotation = Quaternion.identity;

        ItemGuiAttachment attachment = Clip.AddComponent<ItemGuiAttachment>();

        if (itemModel)
        {
            // The snapshot goes into a 64 by 64 texture with a 16-bit depth buffer.
            RenderTexture renderTexture = new RenderTexture(64, 64, 16);

            Camera holdercamera = new GameObject("ItemCamera").AddComponent<Camera>();
            holdercamera.targetTexture = renderTexture;
            holdercamera.transform.SetParent(Clip.transform);
            holdercamera.transform.localPosition = new Vector3(0, UICamDistance, 0);
            holdercamera.nearClipPlane = 0.01f;
            holdercamera.farClipPlane = 20;
            holdercamera.clearFlags = CameraClearFlags.SolidColor;
            holdercamera.backgroundColor = new Color(0, 0, 0, 0);
            // The camera points along the holder's +Y. With a negative UICamDistance that is
            // toward the model at the holder's origin.
            holdercamera.transform.localRotation = Quaternion.LookRotation(new Vector3(0, 1, 0));
            // The camera is disabled so it does not draw every frame; the single Render call below
            // produces the image.
            holdercamera.enabled = false;

            attachment.itemcamera = holdercamera;


            GameObject holder = Instantiate(itemModel, target.position, itemModel.transform.rotation);
            holder.AddComponent<RectTransform>();
            holder.transform.SetParent(Clip.transform);

            holder.transform.localScale = new Vector3(1, 1, 1);
            holder.transform.localPosition = new Vector3();
            holder.transform.localRotation = Quaternion.identity;
            // This replaces the identity rotation set just above with the item's UI angles.
            holder.transform.localRotation = Quaternion.Euler(itemModelUI_rotation);

            IItemAttachmentObject[] components = holder.GetComponentsInChildren<IItemAttachmentObject>();

            foreach (IItemAttachmentObject component in components)
            {
                component.Attached(this);
            }

            target.GetComponent<SlotContent>().ItemAttachment = holder;

            // The holder, the camera and the model take the layer of the InventoryRoot above
            // target before the single render.
            SetLayerRecursively(Clip.gameObject, target.GetComponentInParent<InventoryRoot>().gameObject.layer);
            holdercamera.Render();

            RawImage raw = Clip.AddComponent<RawImage>();
            raw.texture = renderTexture;
            attachment.itemtexture = raw;
            return true;
        }
        else if (itemIcon)
        {
            Image icon = Clip.AddComponent<Image>();
            icon.sprite = itemIcon;

            SetLayerRecursively(Clip.gameObject, target.GetComponentInParent<InventoryRoot>().gameObject.layer);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Writes ItemName, ItemDescription and one ItemEffect_i key per effect into the caller's
    /// dictionary, then lets subclasses add their own keys. It overwrites matching keys but clears
    /// nothing, so effect keys from an earlier, longer list stay. For itemEff ["A", "B"] it sets
    /// ItemEffect_0 to A and ItemEffect_1 to B.
    /// </summary>
    public void CreateTooltipInformation(Dictionary<string, string> tooltipInformation)
    {
        tooltipInformation["ItemName"] = itemName;
        tooltipInformation["ItemDescription"] = itemDesc;
        if (itemEff != null)
        {
            if (itemEff.Length > 0)
            {
                for (int i = 0; i < itemEff.Length; i++)
                {
                    tooltipInformation["ItemEffect_" + i] = itemEff[i];
                }
            }
        }
        AdditionalInformation(tooltipInformation);
    }
    public virtual void AdditionalInformation(Dictionary<string, string> tooltipInformation)
    {
    }

    //NULL ITEM have to be constant. Never modify this item.
    public virtual bool Validate
    {
        // An item counts as real only if it has an icon or a model. Null objects from
        // CreateInstance have neither unless a subclass overrides this, which is how empty slots
        // are recognised.
        get
        {
            if (itemIcon)
                return true;

            if (itemModel)
                return true;

            return false;
        }
    }
    /// <summary>
    /// Holds one shared null object per requested type, filled in lazily by NULLOBJECT.
    /// </summary>
    private static Dictionary<Type, BasicItem> NULLObjectDictionary;
    public static BasicItem NullObject {
        get {
            return NULLOBJECT<BasicItem>();
        }
    }
    /// <summary>
    /// Separate instances match when their itemType and ID are equal. A null argument throws.
    /// </summary>
    public static bool Compare(BasicItem item1, BasicItem item2)
    {
        if (item1.itemType == item2.itemType && item1.ID == item2.ID)
        {
            return true;
        }
        return false;
    }

    public T DownCast<T>() where T : BasicItem
    {
        // Unity's overloaded equality makes this true for a destroyed item as well.
        if (this == null)
        {
            return NULLOBJECT<T>();
        }

        // A failed cast falls back to T's shared null object. For example, BasicItem.NullObject
        // cast to Gemstone yields Gemstone's null object, whose Validate is false.
        T castedInstance = this as T;
        if (castedInstance != null)
        {
            return castedInstance;
        }
        else
        {
            return NULLOBJECT<T>();
        }

    }

    public static T NULLOBJECT<T>() where T : BasicItem
    {
        if (NULLObjectDictionary == null)
        {
            NULLObjectDictionary = new Dictionary<Type, BasicItem>();
        }
        if (!NULLObjectDictionary.ContainsKey(typeof(T)))
        {
            // Each type's null object is created once and reused, so every caller asking for T
            // receives the same instance.
            NULLObjectDictionary.Add(typeof(T), CreateInstance<T>());
        }
        return NULLObjectDictionary[typeof(T)] as T;
    }

    /// <summary>
    /// Returns a new list of exactly count items. Shrinking keeps the first count entries; growing
    /// keeps every entry and pads with T's shared null object. A list of two resized to four gives
    /// both items, then two null objects; a negative count throws.
    /// </summary>
    public static List<T> ResizeItemlist<T>(List<T> list, int count) where T : BasicItem
    {
        List<T> newlist = new List<T>();

        T[] resized = new T[count];

        if (count <= list.Count)
        {
            for (int i = 0; i < count; i++)
            {
                resized[i] = list[i];
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                resized[i] = NULLOBJECT<T>();
            }

            for (int i = 0; i < list.Count; i++)
            {
                resized[i] = list[i];
            }
        }


        newlist.AddRange(resized);
        return newlist;
    }

    /// <summary>
    /// Sets a GameObject's layer and all of its children's layers.
    /// </summary>
    /// <param name="obj">The root GameObject.</param> 
    /// <param name="newLayer">The new layer.</param>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        // Sets the layer on obj and then on every descendant, depth first.
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
}
