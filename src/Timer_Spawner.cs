/*
 * On each tick, calls _SpawnObject for one child index of the spawner and _DeSpawnObject for every
 * other index, moving the chosen index on by one each time.
 */
using UnityEngine;

public class Timer_Spawner : Timer
{
    public ObjectSpawner spawner;

    private int activeObject;

    public override void TimedEvent()
    {
        var objcount = spawner.transform.childCount;
        // This wraps the index. With 3 children, the order is 0, 1, 2, 0.
        if (activeObject >= objcount) activeObject = 0;

        for (var i = 0; i < objcount; i++)
            if (i == activeObject)
                spawner._SpawnObject(i);
            else
                spawner._DeSpawnObject(i);
        activeObject++;
    }
}
