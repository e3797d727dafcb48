/*
 * Compares the local clock with a configured date and hour, at Start or whenever Evaluate is
 * called, and fires OnAfterDate or OnBeforeDate. Update only refreshes a debug string shown in the
 * Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class DateBasedEvent : MonoBehaviour
{
    [Header("Target Date")]
    public int Year = 2026;
    public int Month = 5;
    public int Day = 5;
    public int Hour = 0;

    [Header("Events")]
    public UnityEvent OnBeforeDate;
    public UnityEvent OnAfterDate;

    /// <summary>
    /// This is rebuilt from the fields on every read, with minutes and seconds set to zero; an
    /// out-of-range Month or Day makes the DateTime constructor throw.
    /// </summary>
    private DateTime TargetDate => new DateTime(Year, Month, Day, Hour, 0, 0);

    [Header("Debug")]
    [SerializeField, ReadOnly] private string currentTimeDebug;

    private void Update()
    {
        currentTimeDebug = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
    public void Evaluate()
    {
        // The exact target moment counts as after the date.
        if (DateTime.Now >= TargetDate)
        {
            OnAfterDate?.Invoke();
        }
        else
        {
            OnBeforeDate?.Invoke();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Evaluate();
    }


}
