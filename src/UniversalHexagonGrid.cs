using UnityEngine;

/// <summary>
/// Building grid of a ship. MousePosition is the point under the mouse on the grid's plane, the plane through this
/// transform with its up axis as normal.
/// </summary>
public class UniversalHexagonGrid : MonoBehaviour
{
    public Vector3 MousePosition
    {
        get
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(transform.up, transform.position);
            // A ray parallel to the plane, or pointing away from it, hits nothing: the point lies at infinity.
            if (!plane.Raycast(ray, out float distance))
            {
                return Vector3.positiveInfinity;
            }
            return ray.GetPoint(distance);
        }
    }
}
