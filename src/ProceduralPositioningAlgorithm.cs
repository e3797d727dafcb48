using UnityEngine;

/// <summary>
/// Basic positioning module of a level element: the pieces are spaced evenly along the element's right axis from
/// RangeMin to RangeMax, at the middle of its vertical range, turned as the element and at unit scale. Other
/// modules derive from it; a position with negative infinity in x refuses the slot.
/// </summary>
public class ProceduralPositioningAlgorithm : MonoBehaviour
{
    public virtual Vector3 CalculatePosition(IXRATORLevelElement element, int index, int count)
    {
        float t = count > 1 ? index / (float)(count - 1) : 0.5f;
        return element.transform.position + element.transform.right * Mathf.Lerp(element.RangeMin, element.RangeMax, t)
            + element.transform.up * ((element.VerticalMin + element.VerticalMax) * 0.5f);
    }

    public virtual Quaternion CalculateRotation(IXRATORLevelElement element, int index, int count)
    {
        return element.transform.rotation;
    }

    public virtual Vector3 CalculateScale(IXRATORLevelElement element, int index, int count)
    {
        return Vector3.one;
    }
}
