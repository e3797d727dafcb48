// Stand-in of the Unity engine's Gizmos, for building and running the project outside Unity: nothing is drawn; the
// calls are counted so that a host can see that a gizmo pass ran.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>Draw calls made since the last Engine.Reset.</summary>
        public static int DrawCalls { get; internal set; }

        public static void DrawLine(Vector3 from, Vector3 to) => DrawCalls++;
        public static void DrawSphere(Vector3 center, float radius) => DrawCalls++;
        public static void DrawWireSphere(Vector3 center, float radius) => DrawCalls++;
        public static void DrawWireCube(Vector3 center, Vector3 size) => DrawCalls++;
        public static void DrawMesh(Mesh mesh, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) => DrawCalls++;
    }
}
