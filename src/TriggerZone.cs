using UnityEngine;

/// <summary>
/// A trigger area: whatever enters its 2D trigger is handed to ZoneEnter.
/// </summary>
public class TriggerZone : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        ZoneEnter(other.gameObject);
    }

    protected virtual void ZoneEnter(GameObject other)
    {
    }
}
