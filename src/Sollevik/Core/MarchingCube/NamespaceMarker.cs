namespace Sollevik.Core.MarchingCube
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Core.MarchingCube;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
