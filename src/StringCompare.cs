/*
 * Compares a string to TargetText with exact, case-sensitive equality and invokes OnCorrect or
 * OnNotCorrect.
 */
using UnityEngine;
using UnityEngine.Events;

public class StringCompare : MonoBehaviour
{
    public UnityEvent OnCorrect;
    public UnityEvent OnNotCorrect;
    public string TargetText;

    public void CheckString(string Value)
    {
        if (Value == TargetText)
        {
            OnCorrect.Invoke();
            return;
        }

        OnNotCorrect.Invoke();
    }
}
