using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class containerizes an ImpactEffect prefab so that multiple ImpactEffectPoolers can use the same ImpactEffect prefab without interferring with one another.
/// </summary>
public class ImpactEffectContainer : ScriptableObject
{
    /// <summary>
    /// Provide the ImpactEffect prefab in the inspector.
    /// </summary>
    public ImpactEffect OriginalEffectPrefab;

    /// <summary>
    /// Active count at which the quality multiplier bottoms out at 0.01.
    /// </summary>
    public int QualityMaxImpacts = 10;
    /// <summary>
    /// Past this many active effects the oldest one is reused instead of creating another.
    /// </summary>
    public int TotalMaximumImpacts = 50;

    /// <summary>
    /// Keep a stack of inactive ImpactEffect prefabs.
    /// </summary>
    public Stack<ImpactEffect> InactiveEffectsList = new Stack<ImpactEffect>();
    /// <summary>
    /// Keep a queue of active ImpactEffect prefabs.
    /// </summary>
    public Queue<ImpactEffect> ActiveEffectsList = new Queue<ImpactEffect>();

    public int ActiveImpactEffects;

    public int InactiveBulletListcount;
    public int ActiveBulletListcount;

    public bool DebugMode;

    /// <summary>
    /// Static so the subsystem-registration reset can reach every container asset.
    /// </summary>
    private static List<ImpactEffectContainer> _allContainers = new List<ImpactEffectContainer>();
    public void OnEnable()
    {
        if (!_allContainers.Contains(this))
        {
            _allContainers.Add(this);
        }

        // Clears pools left over from an earlier play session, since ScriptableObject fields
        // outlive it.
        ResetRuntimeState();
    }
    public void ResetRuntimeState()
    {
        if (!Application.isEditor)
        {
            DebugMode = false;
        }

        ActiveImpactEffects = 0;
        InactiveEffectsList.Clear();
        ActiveEffectsList.Clear();
    }
    /// <summary>
    /// This method generates a new impact effect.
    /// It looks for enabled, inactive ImpactEffects first. If none are found it instantiates a copy of the original effect.
    /// </summary>
    public ImpactEffect GenerateImpactEffect()
    {
        ImpactEffect effect;

        // First, try to reuse an inactive effect
        if (InactiveEffectsList.Count > 0 && !DebugMode)
        {
            effect = InactiveEffectsList.Pop();
        }
        else if (ActiveEffectsList.Count >= TotalMaximumImpacts)
        {
            // If none are available, recycle the oldest active effect
            effect = ActiveEffectsList.Dequeue();
            ImpactEffectPoolManager.RemoveEffect(effect);
        }
        else
        {
            // Otherwise, instantiate a new effect
            effect = CreateNewEffect();
        }

        ImpactEffectPoolManager.AddEffect(effect);
        // Enqueue it to the active list and update the count
        ActiveEffectsList.Enqueue(effect);
        ActiveImpactEffects = ActiveEffectsList.Count;

        // Taken after the enqueue, so the new effect counts; with QualityMaxImpacts 10 and 5
        // active, t is 0.5 and the multiplier 0.505.
        effect.ApplyQuality(GetQualityMultiplier());

        InactiveBulletListcount = InactiveEffectsList.Count;
        ActiveBulletListcount = ActiveEffectsList.Count;

        return effect;
    }
    public float GetQualityMultiplier()
    {
        float t = (float)ActiveImpactEffects / QualityMaxImpacts;
        t = Mathf.Clamp01(t);
        return Mathf.Lerp(1f, 0.01f, t);
    }
    /// <summary>
    /// This method safeguards the ImpactEffects an adds them to an inactive list for later use.
    /// </summary>
    public void MakeInactive(ImpactEffect effect)
    {
        ActiveImpactEffects--;

        if (ActiveEffectsList.Count > 0)
        {
            ActiveEffectsList.Dequeue();
        }

        InactiveEffectsList.Push(effect);

        ImpactEffectPoolManager.RemoveEffect(effect);

        InactiveBulletListcount = InactiveEffectsList.Count;
        ActiveBulletListcount = ActiveEffectsList.Count;
    }

    private ImpactEffect CreateNewEffect()
    {
        GameObject newEffect = Instantiate(OriginalEffectPrefab.gameObject);
        // New instances live under the pool manager's root, creating the manager if none exists
        // yet.
        newEffect.transform.parent = ImpactEffectPoolManager.getSingleton.root.transform;
        newEffect.SetActive(true);

        ImpactEffect e = newEffect.GetComponent<ImpactEffect>();
        e.Container = this;

        return e;

    }
    /// <summary>
    /// Runs at play start before scenes load, so pools from a previous session are cleared even
    /// without a domain reload.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetAllContainers()
    {
        foreach (var container in _allContainers)
        {
            container.ResetRuntimeState();
        }
    }
}
