/*
 * While a collider tagged AllowedTag stays inside this trigger, pulls its rigidbody toward the
 * slot on each physics callback. Once IsInRange reports it within 0.1 of the slot, the linked
 * Schalter is activated, and that collider leaving deactivates it.
 */
using Sollevik.Core.Math;
using System;
using UnityEngine;

public class Schalter_Slot : MonoBehaviour
{
    [Range(0f, 1f)] public float SnapSpeed = 0.1f;
    public String AllowedTag;
    public Schalter schalter;


    // Start is called before the first frame update
    void Start()
    {
        if (schalter == null)
        {
            schalter = GetComponent<Schalter>();
        }
    }

    void OnTriggerStay2D(Collider2D col)
    {
        if (col.gameObject.tag == AllowedTag)
        {
            // Closes SnapSpeed of the remaining gap on each callback; at 0.1 that is 10% each
            // time, so the collider approaches the center without a fixed end step.
            col.attachedRigidbody.MovePosition(Vector2.Lerp(col.transform.position, transform.position, SnapSpeed));

            // Checking that State is false keeps Activate from firing again while the collider
            // rests in the slot.
            if (schalter && schalter.State == false && MathUtilities.IsInRange(col.transform.position, transform.position, 0.1f))
            {
                schalter.Activate();
            }
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag == AllowedTag && schalter)
        {
            schalter.Deactivate();
        }
    }
}
