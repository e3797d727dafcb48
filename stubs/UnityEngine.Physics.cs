// Stand-in of the Unity engine's 3D physics, for building and running the project outside Unity. Colliders sit in the
// scene and queries (Raycast, RaycastAll, OverlapSphere) are computed geometrically against them with layer masks;
// Rigidbody only holds its values (no simulation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Lacks Unity's Ignore value, and Collide is 1 here where Unity's is 2.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Collide }

    [Serializable]
    public partial struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// Always the collider's transform, unlike Unity, which gives the attached Rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>Ray against the collider's shape in world space; false when it misses within maxDistance.</summary>
        internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit) { hit = default; return false; }
        /// <summary>
        /// Tests the sphere against the world axis-aligned bounds, so rotated boxes and mesh
        /// colliders can overlap here where Unity, which tests the actual shape, reports no
        /// overlap.
        /// </summary>
        internal virtual bool Overlaps(Vector3 center, float radius)
        {
            var closest = bounds.ClosestPoint(center);
            return (closest - center).sqrMagnitude <= radius * radius;
        }

        /// <summary>Ray against a local-space triangle list, transformed by this collider's object. As in Unity (whose
        /// queries do not hit back faces), only triangles that face the ray count.</summary>
        protected bool IntersectTriangles(Ray ray, float maxDistance, Vector3[] vertices, int[] triangles, out RaycastHit hit)
        {
            hit = default;
            var m = transform.localToWorldMatrix;
            float best = float.PositiveInfinity;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(vertices[triangles[i]]), b = m.MultiplyPoint3x4(vertices[triangles[i + 1]]), c = m.MultiplyPoint3x4(vertices[triangles[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a;
                var p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-9f) continue;
                float inv = 1f / det;
                var s = ray.origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) * inv;
                if (v < 0 || u + v > 1) continue;
                float t = Vector3.Dot(e2, q) * inv;
                var n = Vector3.Cross(e1, e2).normalized;
                if (t < 0 || t > maxDistance || t >= best || Vector3.Dot(n, ray.direction) >= 0) continue;
                best = t;
                hit = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this };
            }
            return best < float.PositiveInfinity;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds() => new Bounds(center, size);
        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            // Slab test in the collider's local space, hit point and normal back in world space.
            var toLocal = transform.worldToLocalMatrix;
            var o = toLocal.MultiplyPoint3x4(ray.origin);
            var d = toLocal.MultiplyVector(ray.direction);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tmin = 0f, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            // As in Unity, a ray that starts inside the box does not hit it.
            if (axis < 0) return false;
            var localPoint = o + d * tmin;
            var worldPoint = transform.TransformPoint(localPoint);
            float dist = Vector3.Distance(ray.origin, worldPoint);
            if (dist > maxDistance) return false;
            var n = Vector3.zero;
            n[axis] = sign;
            hit = new RaycastHit { point = worldPoint, normal = transform.TransformDirection(n).normalized, distance = dist, collider = this };
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        float WorldRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Max(Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z)));
        internal override Bounds LocalBounds() => new Bounds(center, Vector3.one * radius * 2f);
        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var c = transform.TransformPoint(center);
            float r = WorldRadius;
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0) return false;
            float t = -b - Mathf.Sqrt(disc);
            // As in Unity, a ray that starts inside the sphere (or past it) does not hit it.
            if (t < 0 || t > maxDistance) return false;
            var p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = this };
            return true;
        }
        internal override bool Overlaps(Vector3 point, float r) => (point - transform.TransformPoint(center)).sqrMagnitude <= (r + WorldRadius) * (r + WorldRadius);
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Stored only: rays still test the mesh's triangles, whereas Unity gives a convex mesh
        /// collider its convex hull.
        /// </summary>
        public bool convex { get; set; }
        protected void Awake() { if (sharedMesh == null) sharedMesh = GetComponent<MeshFilter>()?.sharedMesh; }
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return sharedMesh != null && IntersectTriangles(ray, maxDistance, sharedMesh.vertices, sharedMesh.triangles, out hit);
        }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
            => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0
                && (!c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers)));

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var dir = ray.direction.normalized;
            var r = new Ray(ray.origin, dir);
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q))
                if (c.Intersect(r, maxDistance, out var hit)) hits.Add(hit);
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, q);
        /// <summary>
        /// This overload and the next take no QueryTriggerInteraction, which Unity's do, so they
        /// always use the global setting.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, q).Where(c => c.Overlaps(position, radius)).ToArray();
    }
}
