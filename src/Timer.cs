/*
 * While enabled, fires at random intervals between MinTime and MaxTime. Each firing calls
 * TimedEvent and then OnTime with ToggleState, which flips afterward. With MustBeColliding set, a
 * tick with nothing in the 2D trigger is skipped and a new wait begins. OnDisable stops the loop.
 */
using System.Collections;
using UnityEngine;

public class Timer : MonoBehaviour
{
    public float MinTime;
    public float MaxTime;
    public bool ToggleState;
    public bool MustBeColliding;

    public UnityBoolEvent OnTime;
    public bool somethingCollides;

    private Coroutine timeRoutine;

    private void OnEnable()
    {
        timeRoutine = StartCoroutine(Time());
    }

    public IEnumerator Time()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(MinTime, MaxTime));
            if (MustBeColliding && !somethingCollides)
            {
                // A skipped tick fires nothing and does not flip ToggleState.
                yield return new WaitForFixedUpdate();
            }
            else
            {
                TimedEvent();
                OnTime.Invoke(ToggleState);
                // Starting from false, the events receive false, true, false, and so on.
                ToggleState = !ToggleState;
            }
        }
    }

    public virtual void TimedEvent()
    {
    }

    private void OnDisable()
    {
        if (timeRoutine != null) StopCoroutine(timeRoutine);
        timeRoutine = null;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        somethingCollides = true;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // Any single exit clears the flag, even while other colliders remain, until the next stay
        // event sets it again.
        somethingCollides = false;
    }
}
