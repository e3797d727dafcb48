/*
 * Collects integer entries one at a time and compares them with CorrectEntry. It fires OnCorrect
 * when every position matches, and OnWrong once a full-length attempt fails. With ignoreOrder both
 * lists are sorted before the comparison, so any permutation counts, and UniqueValuesOnly drops
 * repeated values. The list is reset on enable, and whenever a new entry arrives after the list
 * has already reached full length.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CodeSequence : MonoBehaviour
{
    public int[] CorrectEntry;
    public List<int> entries;

    public UnityEvent OnCorrect;
    public UnityEvent OnWrong;

    [Header("Settings")]
    public bool ignoreOrder = true;
    public bool UniqueValuesOnly;

    public void AddValue(int Value)
    {
        int matchCount = 0;
        // Starts a fresh attempt after a full one, for example after a correct code that was left
        // in entries.
        if (entries.Count >= CorrectEntry.Length)
        {
            entries = new List<int>();
        }
        if (UniqueValuesOnly==true)
        {
            if (entries.Contains(Value)) return;
        }

        entries.Add(Value);

        if (ignoreOrder)
        {
            List<int> sortedCode = new List<int>();
            sortedCode.AddRange(CorrectEntry);

            sortedCode.Sort();
            // Sorting entries in place means the stored list loses the order in which values were
            // entered.
            entries.Sort();

            // At this point entries never holds more than CorrectEntry.Length items, so
            // sortedCode[i] stays in range.
            for (int i = 0; i < entries.Count; i++)
            {
                if (sortedCode[i] == entries[i])
                {
                    matchCount++;
                }
            }
        }
        else
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (CorrectEntry[i] == entries[i])
                {
                    matchCount++;
                }
            }
        }


        // The match count only reaches the full length once entries is full; for example, code
        // {1,2,3} with entries {1,2} gives 2, and neither event fires.
        if (matchCount == CorrectEntry.Length)
        {
            OnCorrect.Invoke();
        }
        else
        {
            if (entries.Count == CorrectEntry.Length)
            {
                OnWrong.Invoke();
                entries.Clear();
            }
        }
    }


    void OnEnable()
    {
        entries = new List<int>();
    }
}
