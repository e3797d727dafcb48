namespace Sollevik.Core.Voxel
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Core.Voxel;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
