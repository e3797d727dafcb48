/*
 * Marks the child under which ItemMeshGenerator groups its mesh combiners.
 */
using UnityEngine;

public class ItemMeshCluster :MonoBehaviour
{ }
