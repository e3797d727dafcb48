/*
 * When something enters the zone, runs each child SpawnModule's spawn coroutine in order, waiting
 * for each to finish plus a random pause. IsSpawning blocks a new run until the sequence ends.
 */
using System.Collections;
using UnityEngine;

public class SwarmSpawner : TriggerZone
{
    public float TimeBetweenSpawnsMin = 1;
    public float TimeBetweenSpawnsMax = 1;

    public bool IsSpawning;

    protected override void ZoneEnter(GameObject other)
    {
        Debug.Log("Start Spawning");
        // Entries during a run still log but start nothing.
        if (!IsSpawning) StartCoroutine(spawnsystem());
    }

    private IEnumerator spawnsystem()
    {
        IsSpawning = true;
        //SpawnModule are children
        var spawners = GetComponentsInChildren<SpawnModule>();
        for (var i = 0; i < spawners.Length; i++)
        {
            // Yielding the enumerator runs it as a nested coroutine, so the next module waits for
            // this one to finish.
            yield return spawners[i].SpawnObjects(transform);
            yield return new WaitForSeconds(Random.Range(TimeBetweenSpawnsMin, TimeBetweenSpawnsMax));
        }

        yield return new WaitForFixedUpdate();
        IsSpawning = false;
    }
}
