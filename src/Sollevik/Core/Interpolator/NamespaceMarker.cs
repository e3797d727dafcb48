namespace Sollevik.Core.Interpolator
{
    /// <summary>
    /// Placeholder that lets `using Sollevik.Core.Interpolator;` compile; the project's files import this namespace but use no type of it.
    /// </summary>
    internal static class NamespaceMarker { }
}
