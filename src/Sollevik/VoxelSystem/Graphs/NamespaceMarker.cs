namespace Sollevik.VoxelSystem.Graphs
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.VoxelSystem.Graphs;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
