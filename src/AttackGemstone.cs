/*
 * Fires a bullet from this object's BulletLauncher whenever the base controller triggers its
 * effect.
 */
using UnityEngine;

public class AttackGemstone : GemstoneController
{

    public BulletLauncher Launcher;
    void Start()
    {
        if (!Launcher)
        {
            Launcher = GetComponent<BulletLauncher>();
        }
    }

    public override void Effekt()
    {
        Launcher._LaunchBullet();
    }
}
