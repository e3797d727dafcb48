/*
 * Checks for free space with a physics overlap sphere, then copies a prefab to its own position
 * and rotation, parents it under itself and adjusts z as configured. It then triggers the
 * SpawnEffects on the new object and passes its Owner to every IOwnable component, inactive ones
 * included. Editor gizmos draw the check radius and local axes.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour, IOwnable
{
    public bool RequiresClearSpace = true;
    public float ClearSpaceSize = 5;
    /// <summary>
    /// int.MaxValue sets every layer bit except layer 31.
    /// </summary>
    public LayerMask ClearSpaceCheckMask = int.MaxValue;
    public bool IgnoreZCoordinate = true;
    public bool ZeroZCoordinate = true;

    public GameobjectData Owner { get; set; }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.gray;
        Gizmos.DrawWireSphere(transform.position, ClearSpaceSize);

        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + transform.right * ClearSpaceSize);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + transform.up * ClearSpaceSize);

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * ClearSpaceSize);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + transform.right * ClearSpaceSize);
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + transform.up * ClearSpaceSize);
    }

    public virtual bool IsValid()
    {
        // Any collider on the mask within ClearSpaceSize invalidates the point. This is a 3D
        // physics query, so 2D colliders are not counted.
        if (RequiresClearSpace && Physics.OverlapSphere(transform.position, ClearSpaceSize, ClearSpaceCheckMask).Length != 0) return false;

        return true;
    }

    public virtual GameObject SpawnObject(GameObject prefab)
    {
        if (prefab == null) return null;
        var NewObject = Instantiate(prefab);
        var newpos = transform.position;
        // This needs a parent transform. ZeroZCoordinate runs after it and overrides it, so with
        // both defaults true, z ends at 0.
        if (IgnoreZCoordinate) newpos.z = transform.parent.position.z;
        if (ZeroZCoordinate) newpos.z = 0;

        NewObject.transform.position = newpos;
        NewObject.transform.rotation = transform.rotation;

        // The default SetParent keeps the world pose set above.
        NewObject.transform.SetParent(transform);
        NewObject.SetActive(true);

        // The object is activated first because coroutines cannot start on inactive objects.
        // Effects on inactive children are not found here.
        foreach (var s in NewObject.GetComponentsInChildren<SpawnEffect>()) s._Spawn();

        foreach (var t in NewObject.GetComponentsInChildren<IOwnable>(true)) t.Owner = Owner;

        return NewObject;
    }
}
