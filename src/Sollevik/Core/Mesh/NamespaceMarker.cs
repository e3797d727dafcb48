namespace Sollevik.Core.Mesh
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Core.Mesh;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
