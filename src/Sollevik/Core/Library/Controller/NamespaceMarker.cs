namespace Sollevik.Core.Library.Controller
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Core.Library.Controller;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
