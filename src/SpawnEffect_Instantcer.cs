/*
 * Instead of showing its children, plays a particle system and then places active copies of the
 * hidden children under its own parent. It keeps at most MaximumSpawns copies by destroying the
 * oldest. currentState is reset after each round, so _Spawn can fire again. _DeSpawn does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnEffect_Instantcer : SpawnEffect
{
    public float WaitTime = 2;
    public int MaximumSpawns = 3;
    private ParticleSystem effect;

    public Queue<Transform> spawnqueue;

    protected override void InitEffect()
    {
        effect = GetComponent<ParticleSystem>();
        // Children start hidden whatever InitialState says, because they are only cloned.
        setinactive();
    }

    protected override IEnumerator Spawneffect()
    {
        yield return new WaitForSeconds(WaitTime);
        effect.Play();
        // Copying starts halfway through the particle system's main duration.
        yield return new WaitForSeconds(effect.main.duration / 2);
        setinactive();
        createinstance();
    }

    protected override IEnumerator DeSpawneffect()
    {
        yield return null;
    }

    public void createinstance()
    {
        if (spawnqueue == null) spawnqueue = new Queue<Transform>();

        for (var i = 0; i < transform.childCount; i++)
        {
            var t = Instantiate(transform.GetChild(i));
            // A clone of a hidden child starts inactive, so it is switched on explicitly.
            t.gameObject.SetActive(true);
            t.transform.position = transform.GetChild(i).position;
            t.transform.rotation = transform.GetChild(i).rotation;
            t.transform.localScale = transform.GetChild(i).localScale;
            t.SetParent(transform.parent);

            spawnqueue.Enqueue(t);
            // The limit counts copies, not rounds. With MaximumSpawns 3 and one child, the fourth
            // round destroys the first copy.
            if (spawnqueue.Count > MaximumSpawns)
            {
                var todestroy = spawnqueue.Dequeue();
                // Unity's null check skips copies that have already been destroyed elsewhere.
                if (todestroy) Destroy(todestroy.gameObject);
            }
        }

        currentState = false;
    }
}
