/*
 * Marker component that the attach methods add and later search for when clearing.
 */
using UnityEngine;

public class ItemAttachment : MonoBehaviour
{ }
