namespace Sollevik.Metaball.Internal
{
    /// <summary>
    /// Imported with `using static` by the density code; the native lists' own ElementAt serves its callers, so
    /// it holds no member yet.
    /// </summary>
    public static class MetaballExtensions { }
}
