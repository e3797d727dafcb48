/*
 * Routes a single integer to one of five UnityEvents. TriggerIt fires the event matching Value,
 * TriggerLesserEqual fires the events for indices 0 through Value-1 in ascending order, and
 * TriggerBranch fires a chosen index without leaving Value changed. SetValue and AddValue only
 * change Value and fire nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class Brachner : MonoBehaviour
{
    /// <summary>
    /// Range only limits the Inspector slider; SetValue and AddValue can still push Value outside
    /// 0–4.
    /// </summary>
    [Range(0, 4)]
    public int Value;

    public UnityEvent OnValue_0;
    public UnityEvent OnValue_1;
    public UnityEvent OnValue_2;
    public UnityEvent OnValue_3;
    public UnityEvent OnValue_4;

    public void TriggerIt()
    {
        switch (Value)
        {
            // Values outside 0–4 land here and invoke nothing.
            default:
                break;
            case 0:
                OnValue_0.Invoke();
                break;
            case 1:
                OnValue_1.Invoke();
                break;
            case 2:
                OnValue_2.Invoke();
                break;
            case 3:
                OnValue_3.Invoke();
                break;
            case 4:
                OnValue_4.Invoke();
                break;
        }
    }
    public void TriggerLesserEqual()
    {
        // Counts up from 0 while i < Value, so Value 3 fires events 0, 1 and 2, and Value 0 or a
        // negative Value fires none.
        for (int i = 0; i < Value; i++)
        {
            switch (i)
            {
                case 0:
                    OnValue_0.Invoke();
                    break;
                case 1:
                    OnValue_1.Invoke();
                    break;
                case 2:
                    OnValue_2.Invoke();
                    break;
                case 3:
                    OnValue_3.Invoke();
                    break;
                case 4:
                    OnValue_4.Invoke();
                    break;
            }
        }
    }

    /// <summary>
    /// Fires the given branch, then restores Value, so listeners reading Value during the call see
    /// branch.
    /// </summary>
    public void TriggerBranch(int branch)
    {
        int previousValue = Value;
        Value = branch;
        // TriggerIt reads the field rather than taking a parameter, which is why the branch is
        // swapped into Value for the call.
        TriggerIt(); 
        Value = previousValue;
    }
    public void SetValue(int Value)
    {
        this.Value=Value;
    }
    public void AddValue(int Value)
    {
        // There is no clamping, so Value 4 plus 1 gives 5, which TriggerIt then ignores.
        this.Value+=Value;
    }
}
