/*
 * Base class for show and hide effects on an object's children. _Spawn and _DeSpawn each start a
 * coroutine that ends by switching every child on or off. Subclasses change how by overriding the
 * coroutines and InitEffect. currentState records whether the children are shown and turns
 * repeated calls into no-ops. With LimitChanges set, each accepted call uses up one of
 * AllowedChanges. _Initialize sets the starting state and lets subclasses cache components.
 */
using System.Collections;
using UnityEngine;

public class SpawnEffect : MonoBehaviour
{
    public int AllowedChanges = 1;
    public bool InitialState;
    public bool LimitChanges;

    [HideInInspector] public bool currentState;

    public void _Initialize()
    {
        for (var i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(InitialState);

        gameObject.SetActive(true);
        currentState = InitialState;
        InitEffect();
    }

    public void _Spawn()
    {
        if (LimitChanges && AllowedChanges <= 0) return;
        if (currentState)
            return;

        StartCoroutine(Spawneffect());
        // The count drops when the coroutine starts, not when it ends. With AllowedChanges at 1, a
        // spawn followed by a despawn leaves the despawn refused.
        if (LimitChanges) AllowedChanges--;
    }

    public void _DeSpawn()
    {
        if (LimitChanges && AllowedChanges <= 0) return;
        if (!currentState)
            return;
        StartCoroutine(DeSpawneffect());
        if (LimitChanges) AllowedChanges--;
    }

    public void setactive()
    {
        for (var i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(true);

        currentState = true;
    }

    public void setinactive()
    {
        for (var i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(false);

        currentState = false;
    }

    protected virtual void InitEffect()
    {
    }

    protected virtual IEnumerator Spawneffect()
    {
        yield return new WaitForSeconds(1);
        setactive();
    }

    protected virtual IEnumerator DeSpawneffect()
    {
        yield return new WaitForSeconds(1);
        setinactive();
    }
}
