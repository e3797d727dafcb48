/*
 * Holds a list of spawnable objects. When its coroutine runs, it visits each SpawnPoint child in
 * turn and places a randomly chosen entry at every valid point, pausing a random time between
 * points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnModule : MonoBehaviour
{
    public List<GameobjectData> ObjectsToSpawn = new List<GameobjectData>();
    public float TimeBetweenSpawnsMin = 1;
    public float TimeBetweenSpawnsMax = 1;

    private void Start()
    {
        // The listed objects are switched off at Start. SpawnPoint activates each copy it makes.
        for (var i = 0; i < ObjectsToSpawn.Count; i++) ObjectsToSpawn[i].gameObject.SetActive(false);
    }

    public virtual IEnumerator SpawnObjects(Transform spawner)
    {
        if (ObjectsToSpawn.Count > 0)
        {
            //Spawner points are children
            var spawners = GetComponentsInChildren<SpawnPoint>();
            for (var i = 0; i < spawners.Length; i++)
            {
                if (spawners[i].IsValid()) spawners[i].SpawnObject(ObjectsToSpawn[Random.Range(0, ObjectsToSpawn.Count)].gameObject);
                // The pause follows every point, invalid or last ones included. With min and max
                // both 1, it is always 1 second.
                yield return new WaitForSeconds(Random.Range(TimeBetweenSpawnsMin, TimeBetweenSpawnsMax));
            }
        }

        yield return new WaitForFixedUpdate();
    }
}
