using UnityEngine;

/// <summary>
/// Fires copies of the Bullet prefab from LaunchPoint (or this transform), facing its way.
/// </summary>
public class BulletLauncher : MonoBehaviour
{
    public GameObject Bullet;
    public Transform LaunchPoint;

    public void _LaunchBullet()
    {
        Transform origin = LaunchPoint ? LaunchPoint : transform;
        Instantiate(Bullet, origin.position, origin.rotation);
    }
}
