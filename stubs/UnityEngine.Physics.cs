// Stand-in of the Unity engine's physics colliders, for building and running the project outside Unity.
// Colliders hold their values; nothing is simulated.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }
}
