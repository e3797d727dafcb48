using UnityEngine;

namespace Sollevik.Core.SollevikAttributes
{
    /// <summary>
    /// Shows a field in the inspector as text that cannot be edited; it holds no data.
    /// </summary>
    public class ReadonlyTextAttribute : PropertyAttribute { }
}
