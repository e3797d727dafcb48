// Stand-in of the Unity engine's Transform hierarchy for building and running the project outside Unity.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        /// <summary>
        /// Kept as a copy in SetParent's worldPositionStays branch.
        /// </summary>
        internal readonly List<Transform> children = new List<Transform>();
        Transform parent_;
        Vector3 localPosition_ = Vector3.zero;
        Quaternion localRotation_ = Quaternion.identity;
        Vector3 localScale_ = Vector3.one;

        public Vector3 localPosition { get => localPosition_; set => localPosition_ = value; }
        public Quaternion localRotation { get => localRotation_; set => localRotation_ = value; }
        public Vector3 localScale { get => localScale_; set => localScale_ = value; }
        public Vector3 localEulerAngles => localRotation_.eulerAngles;

        public Transform parent { get => parent_; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition_, localRotation_, localScale_);
                return parent_ == null ? local : parent_.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parent_ == null ? localPosition_ : parent_.localToWorldMatrix.MultiplyPoint3x4(localPosition_);
            set => localPosition = parent_ == null ? value : parent_.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => parent_ == null ? localRotation_ : parent_.rotation * localRotation_;
            set => localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 lossyScale => parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            parent_?.children.Remove(this);
            parent_ = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                localPosition_ = p == null ? pos : p.worldToLocalMatrix.MultiplyPoint3x4(pos);
                localRotation_ = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = gameObject != null && gameObject.activeInHierarchy;
            if (gameObject != null && !gameObject.destroyed && wasActive != nowActive)
                Engine.ActivationChanged(gameObject, nowActive);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public Transform Find(string n)
        {
            var parts = n.Split('/');
            Transform t = this;
            foreach (var part in parts)
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public void SetSiblingIndex(int index)
        {
            // A transform without a parent is left where it is in this stub, while Unity reorders
            // it among the scene's root objects.
            if (parent_ == null) return;
            parent_.children.Remove(this);
            parent_.children.Insert(Mathf.Clamp(index, 0, parent_.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal void MoveTo(Transform t)
        {
            t.localPosition_ = localPosition_; t.localRotation_ = localRotation_; t.localScale_ = localScale_;
            t.parent_ = parent_;
            if (parent_ != null) parent_.children[parent_.children.IndexOf(this)] = t;
            foreach (var c in children) { c.parent_ = t; t.children.Add(c); }
            children.Clear();
            destroyed = true;
        }

        internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (var c in children.ToArray())
                foreach (var d in c.SelfAndDescendants(includeInactive))
                    yield return d;
        }
        internal T GetComponentInChildrenImpl<T>(bool includeInactive) => GetComponentsInChildrenImpl<T>(includeInactive).FirstOrDefault();
        internal T[] GetComponentsInChildrenImpl<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
    }
}
