/*
 * Marker attribute for serialized fields; it carries no data, so any read-only display depends on
 * a matching property drawer.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
}
