/*
 * Plays an array of TimedEvents in order on a coroutine, invoking each event and then waiting its
 * delay before the next. Only one run exists at a time, and Locked blocks both starting and
 * aborting. Pausing holds the run after the current event until it is resumed, and aborting stops
 * the run and fires every AbortEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventSequence : MonoBehaviour
{
    public bool Locked;
    /// <summary>
    /// True from the start of a run until its last delay ends, it is aborted, or the object is
    /// destroyed.
    /// </summary>
    public bool IsRunning { get; private set; }
    private bool Paused;

    public bool PlayOnEnable;

    public TimedEvent[] TimedEvents;
    public UnityEvent[] AbortEvents;

    private Coroutine runningSequence;

    public void _Startsequence()
    {
        // Locked blocks starting; each unlocked call stops a running sequence and starts it anew.
        if (Locked==false)
        {
            if (runningSequence != null) StopCoroutine(runningSequence);
            runningSequence = StartCoroutine(sequence());
        }
    }
    public void _PauseSequence()
    {
        Paused = true;
    }
    public void _ResumeSequence()
    {
        Paused = false;
    }
    public void _Abortsequence()
    {
        if (!Locked)
        {
            IsRunning = false;
            if (runningSequence != null) StopCoroutine(runningSequence);
            runningSequence = null;

            for (int i = 0; i < AbortEvents.Length; i++)
            {
                AbortEvents[i].Invoke();
            }
        }
    }

    void OnDestroy()
    {
        IsRunning = false;
        if (runningSequence != null) StopCoroutine(runningSequence);
        runningSequence = null;
    }

    IEnumerator sequence()
    {
        IsRunning = true;
        for (int i = 0; i < TimedEvents.Length; i++)
        {
            TimedEvents[i].Event.Invoke();
            // The pause flag is only polled after an event has fired, once per physics step, so a
            // pause set during a delay takes hold after the next event fires.
            while (Paused)
            {
                yield return new WaitForFixedUpdate();
            }
            // WaitForSeconds uses scaled game time, so a time scale of zero also holds the
            // sequence.
            yield return new WaitForSeconds(TimedEvents[i].TImeUntilNextEvent);
        }
        IsRunning = false;
        yield return null;
    }

    public void IsLocked(bool locked)
    {
        Locked = locked;
    }
    public void _DestroyItself()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// With PlayOnEnable, re-enabling the object restarts the sequence from the first event, unless
    /// it is Locked.
    /// </summary>
    void OnEnable()
    {
        if(PlayOnEnable)
        {
            _Startsequence();
        }
    }
}

[System.Serializable]
public class TimedEvent
{
    public UnityEvent Event;
    /// <summary>
    /// Seconds to wait after this event before the next one; the last event's wait still delays
    /// IsRunning turning false.
    /// </summary>
    public float TImeUntilNextEvent;
}
