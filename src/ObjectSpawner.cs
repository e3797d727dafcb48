using UnityEngine;

/// <summary>
/// Spawns and despawns its children by index: through the child's SpawnEffect where it has one, else by showing
/// or hiding the child.
/// </summary>
public class ObjectSpawner : MonoBehaviour
{
    private void Start()
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            var effect = transform.GetChild(i).GetComponent<SpawnEffect>();
            if (effect) effect._Initialize();
        }
    }

    public void _SpawnObject(int index)
    {
        var child = transform.GetChild(index);
        var effect = child.GetComponent<SpawnEffect>();
        if (effect) effect._Spawn();
        else child.gameObject.SetActive(true);
    }

    public void _DeSpawnObject(int index)
    {
        var child = transform.GetChild(index);
        var effect = child.GetComponent<SpawnEffect>();
        if (effect) effect._DeSpawn();
        else child.gameObject.SetActive(false);
    }
}
