using UnityEngine;

/// <summary>
/// Fires copies of the Bullet prefab from this transform, facing its way.
/// </summary>
public class BulletLauncher : MonoBehaviour
{
    public GameObject Bullet;

    public void _LaunchBullet()
    {
        Instantiate(Bullet, transform.position, transform.rotation);
    }
}
