namespace Sollevik.Core.Structs
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Core.Structs;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
