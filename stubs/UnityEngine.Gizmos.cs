// Stand-in of the Unity editor's Gizmos, for building and running the project outside Unity: the state is held and
// the draw calls draw nothing.
namespace UnityEngine
{
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
