// Stand-in of Unity.Mathematics for building the project outside Unity. The project imports the namespace (and
// `using static Unity.Mathematics.math`) but calls none of its members, so only the class stands here.
namespace Unity.Mathematics
{
    public static partial class math { }
}
