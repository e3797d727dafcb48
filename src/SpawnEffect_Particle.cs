/*
 * Plays the attached particle system after WaitTime and switches the children on or off halfway
 * through its main duration. With WaitTime 2 and a duration of 4, the children change at 4
 * seconds.
 */
using System.Collections;
using UnityEngine;

public class SpawnEffect_Particle : SpawnEffect
{
    public float WaitTime = 2;
    private ParticleSystem effect;

    protected override void InitEffect()
    {
        effect = GetComponent<ParticleSystem>();
    }

    protected override IEnumerator Spawneffect()
    {
        yield return new WaitForSeconds(WaitTime);
        effect.Play();
        yield return new WaitForSeconds(effect.main.duration / 2);
        setactive();
    }

    protected override IEnumerator DeSpawneffect()
    {
        yield return new WaitForSeconds(WaitTime);
        effect.Play();
        yield return new WaitForSeconds(effect.main.duration / 2);
        setinactive();
    }
}
