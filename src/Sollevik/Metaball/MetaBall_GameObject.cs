using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System;

using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Sollevik.Metaball
{

    /// <summary>
    /// Describes a mesh voxel spawner. It contains a bunch of states concernd with updating informations when
    /// the associated gameobject changes position, scale or rotation
    /// </summary>
    [ExecuteInEditMode]
    public class MetaBall_GameObject : MonoBehaviour
    {
        /// <summary>
        /// determines if the analytic form is disabled
        /// </summary>
        public bool Disabled = false;

        /// <summary>
        /// The generator this object belongs to
        /// </summary>
        public MetaballGenerator generator;

        /// <summary>
        /// Target dimension that should be used
        /// </summary>
        public int TargetDimension = 1;

        /// <summary>
        /// The meta object type
        /// </summary>
        public MetaType MetaObjectType = MetaType.Blob;

        /// <summary>
        /// Start value of the shape algorithm
        /// </summary>
        public float InitialValue = 1;
        /// <summary>
        /// Multiplier applied to the final value
        /// </summary>
        public float FinalMultiplier = 1;
        /// <summary>
        /// Blob / Cylinder Radius
        /// </summary>
        [HideInInspector] public float Radius = 0.5f;
        /// <summary>
        /// Cylinder Height
        /// </summary>
        [HideInInspector][Range(0, 5)] public float Height = 1.0f;
        /// <summary>
        /// Box Size
        /// </summary>
        [HideInInspector] public Vector3 BoxSize = new Vector3(1, 1, 1);
        /// <summary>
        /// Radius of the box edges
        /// </summary>
        [HideInInspector] public Vector3 RadialAxis = new Vector3(1, 1, 1);
        /// <summary>
        /// currently unused
        /// </summary>
        [HideInInspector] public Vector3 AxisMultiplier = new Vector3(1, 1, 1);

        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_A = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_B = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_C = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_D = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_E = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_F = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_G = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_H = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_I = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_J = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_K = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_L = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_M = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_N = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_O = 0;
        /// <summary>
        /// A float pointer used with special types like noise to modify behavior
        /// </summary>
        [HideInInspector] public float SpecialValue_P = 0;

        /// <summary>
        /// stores the objects instance id
        /// </summary>
        [HideInInspector]
        public int instanceID = 0;

        /// <summary>
        /// The checksum that each time the transform or meta values are updated is used to check if something has changed which would
        /// require a refresh
        /// </summary>
        [SerializeField]
        [HideInInspector]
        int checksum = 0;

        /// <summary>
        /// Internal used to update changes if either the meta type changes or dimension change
        /// </summary>
        [HideInInspector]
        public MetaType CurrentObjectType = MetaType.Blob;

        /// <summary>
        /// Internal used to update changes if either the meta type changes or dimension change
        /// </summary>
        [HideInInspector]
        public int CurrentDimension = 0;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color32(255, 255, 255, 10);
            Gizmos.DrawWireSphere(transform.position, Radius * transform.lossyScale.x);
        }

        /// <summary>
        /// Forces the meta value to refresh its position in the voxel field
        /// </summary>
        /// <param name="force"></param>
        public void UpdateChanges(bool force = false)
        {
            if (HasChanged() || force)
            {
                instanceID = gameObject.GetInstanceID();
                // When the type or dimension changes, old entries are removed under the previous
                // dimension, because that is the dimension they were stored in.
                if (CurrentObjectType != MetaObjectType || CurrentDimension != TargetDimension)
                {
                    //Remove All Instances
                    for (int i = 0; i < FetchedGenerators.Count; i++)
                    {
                        generator.MakeChunkHot(FetchedGenerators[i]);
                        FetchedGenerators[i].RemoveMetaObject(this, FetchedObjectID[i], CurrentDimension);
                    }
                    CurrentObjectType = MetaObjectType;
                    CurrentDimension = TargetDimension;
                }
                else
                {
                    for (int i = 0; i < FetchedGenerators.Count; i++)
                    {
                        generator.MakeChunkHot(FetchedGenerators[i]);
                        FetchedGenerators[i].RemoveMetaObject(this, FetchedObjectID[i], TargetDimension);
                    }
                }
                // The object is re-placed from scratch. Every chunk it touched before has already
                // been made hot, so each one is rebuilt without it.
                FetchedGenerators.Clear();
                FetchedObjectID.Clear();
                // The extent is Radius, or as far as the shape reaches past it turned any way: the box
                // of a box or diamond scaled with the object (the ellipse's falloff reaching past its
                // box), the scaled icosahedron, and the cone's radii and length. World position is
                // used for the lookup.
                Vector3 box = Vector3.Scale(BoxSize, transform.localScale);
                float reach = MetaObjectType switch
                {
                    MetaType.Box or MetaType.Diamond => box.magnitude,
                    MetaType.Ellypse => box.magnitude * Mathf.Sqrt(Mathf.Max(0, InitialValue) / 0.33f),
                    MetaType.Icosahedron => Radius * Mathf.Abs(transform.localScale.x),
                    MetaType.Cone => Mathf.Max(SpecialValue_A, SpecialValue_B) + Mathf.Abs(SpecialValue_C) + Mathf.Max(0, InitialValue),
                    _ => Radius,
                };
                Vector3 extents = Vector3.one * Mathf.Max(Radius, reach);
                generator.WorldPositionToGenerators(transform.position, extents, extents, FetchedGenerators);

                for (int i = 0; i < FetchedGenerators.Count; i++)
                {
                    // Passing -1 asks for a new entry. The ID that comes back is kept at the same
                    // index as its chunk, so the two lists must stay the same length.
                    int ID = FetchedGenerators[i].UpdateMetaObject(this, -1, TargetDimension);
                    FetchedGenerators[i].SetVisualsDirty();
                    FetchedObjectID.Add(ID);
                }
            }
        }

        /// <summary>
        /// Removes this object from the voxel field
        /// </summary>
        public void RemoveFromField()
        {
            for (int i = 0; i < FetchedGenerators.Count; i++)
            {
                FetchedGenerators[i].RemoveMetaObject(this, FetchedObjectID[i], CurrentDimension);
                // The chunk is looked up again so it is marked hot and gets re-meshed without this
                // object.
                generator.WorldPositionToGenerator(FetchedGenerators[i].transform.position);
            }
            FetchedGenerators.Clear();
            FetchedObjectID.Clear();
        }

        /// <summary>
        /// Used to reinitialize the current data arrays for fetched generators and ID array
        /// </summary>
        public void CleanUp()
        {
            // Only the cached chunk references are dropped here; the chunks' own data is left
            // untouched.
            FetchedGenerators.Clear();
            FetchedObjectID.Clear();
            CurrentObjectType = MetaObjectType;
            CurrentDimension = TargetDimension;
        }

        private void OnEnable()
        {
            if (generator && generator.Initialized)
            {
                // Disabled and enabled are checked in sequence. A disabled object is re-queued for
                // removal and never re-enabled here.
                if (Disabled)
                    SetDisabled();
                if (!Disabled)
                    SetEnabled();
            }
        }
        private void OnDestroy()
        {
            SetDisabled();
        }

        /// <summary>
        /// Sets this object to be disabled
        /// </summary>
        public void SetDisabled()
        {
            Disabled = true;
            if (generator)
                generator.DisableMetaObject(this);
        }

        /// <summary>
        /// Sets this object to be enabled
        /// </summary>
        public void SetEnabled()
        {
            Disabled = false;
            // Syncing the current values first makes UpdateChanges take the plain removal path,
            // using TargetDimension.
            CurrentObjectType = MetaObjectType;
            CurrentDimension = TargetDimension;
            if (generator)
            {
                generator.EnableMetaObject(this);
                if (generator.Initialized)
                    UpdateChanges(true);
            }
        }

        /// <summary>
        /// Called every frame update to check if something has changed
        /// </summary>
        public bool HasChanged()
        {
            // The generator is found lazily from the parents. If there is none, the
            // GetMetaPosition call below throws.
            if (!generator)
                generator = GetComponentInParent<MetaballGenerator>();

            Vector3 pos = generator.GetMetaPosition(this);
            Quaternion rotation = generator.GetMetaRotation(this);

            // Every value is folded into a hash in turn, so changes that would cancel out in a sum
            // are still seen: x going up by 1 while y goes down by 1 changes the checksum.
            int checkCode = HashCode.Combine(pos.x, pos.y, pos.z, InitialValue, Radius, FinalMultiplier, MetaObjectType, Height);
            checkCode = HashCode.Combine(checkCode, BoxSize.x, BoxSize.y, BoxSize.z, RadialAxis.x, RadialAxis.y, RadialAxis.z, rotation);
            checkCode = HashCode.Combine(checkCode, TargetDimension, AxisMultiplier.x, AxisMultiplier.y, AxisMultiplier.z, SpecialValue_A, SpecialValue_B, SpecialValue_C);
            checkCode = HashCode.Combine(checkCode, SpecialValue_D, SpecialValue_E, SpecialValue_F, SpecialValue_G, SpecialValue_H, SpecialValue_I, SpecialValue_J);
            checkCode = HashCode.Combine(checkCode, SpecialValue_K, SpecialValue_L, SpecialValue_M, SpecialValue_N, SpecialValue_O, SpecialValue_P);

            // Any change in the hash at all triggers a refresh.
            if (!checkCode.Equals(checksum))
            {
                checksum = checkCode;
                return true;
            }
            return false;
        }

        private void OnDuplicate()
        {

        }

        /// <summary>
        /// These lists are not serialized, so they are empty after a reload until the object is
        /// placed again.
        /// </summary>
        [HideInInspector][NonSerialized] public List<MetaGeneratorChunk> FetchedGenerators = new List<MetaGeneratorChunk>();
        [HideInInspector][NonSerialized] public List<int> FetchedObjectID = new List<int>();
    }
}
