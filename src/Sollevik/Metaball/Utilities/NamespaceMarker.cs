namespace Sollevik.Metaball.Utilities
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Metaball.Utilities;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
