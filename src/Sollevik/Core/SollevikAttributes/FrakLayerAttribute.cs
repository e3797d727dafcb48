/*
 * Marker attribute with no members, applied to OcclusionCamera's layer field.
 */
using UnityEngine;

namespace Sollevik.Core.SollevikAttributes
{
    public class FrakLayerAttribute : PropertyAttribute { }
}
