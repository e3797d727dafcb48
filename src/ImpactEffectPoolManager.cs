/*
 * Keeps one manager that parents pooled impact effects and drives their lifetimes: every active
 * effect sits in one static list, and each physics step calls ImpactEffectUpdate on each of them.
 * Each effect stores its own list position, so removal takes constant time. _ProduceImpactEffect
 * takes an effect from a container, places it, sets its layer and activates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImpactEffectPoolManager : MonoBehaviour
{

    private static ImpactEffectPoolManager instance;

    public GameObject root;
    public GameObject expirationroot;

    static List<ImpactEffect> effects = new List<ImpactEffect>(256);

    public static ImpactEffectPoolManager getSingleton
    {
        get
        {
            // Looks for an existing manager in the scene first, then falls back to instantiating
            // the ImpactEffectPoolManager prefab from Resources and keeping it across scene loads.
            if (instance == null)
            {
                instance = FindObjectOfType<ImpactEffectPoolManager>();

                if (instance == null)
                {
                    instance = Instantiate((GameObject)Resources.Load("ImpactEffectPoolManager")).GetComponent<ImpactEffectPoolManager>();
                    DontDestroyOnLoad(instance.gameObject);
                }
            }

            return instance;
        }
    }

    public static void AddEffect(ImpactEffect e)
    {
        e.listIndex = effects.Count;
        effects.Add(e);
    }

    public static void RemoveEffect(ImpactEffect e)
    {
        int index = e.listIndex;
        int lastIndex = effects.Count - 1;

        // This is a swap-remove: the last effect moves into the freed slot and takes its index, so
        // removing index 1 from [A,B,C] leaves [A,C] with C now at index 1.
        if (index != lastIndex)
        {
            ImpactEffect lastEffect = effects[lastIndex];
            effects[index] = lastEffect;
            lastEffect.listIndex = index;
        }

        effects.RemoveAt(lastIndex);
    }

    internal void _ProduceImpactEffect(
    ImpactEffectContainer impactEffectContainer,
    Vector3 position,
    Quaternion rotation,
    Vector3 scale,
    int layer,
    ImpactEffectOptions options)
    {
        ImpactEffect effect = impactEffectContainer.GenerateImpactEffect();

        var t = effect.MainTransform;
        t.position = position;
        t.rotation = rotation;
        t.localScale = scale;

        effect.MainGameObject.layer = layer;
        effect.Activate(options);
    }
    void FixedUpdate()
    {
        // Iterates backwards because an update can deactivate an effect and swap-remove it; the
        // element moved into slot i has then already been updated on this step.
        for (int i = effects.Count - 1; i >= 0; i--)
        {
            effects[i].ImpactEffectUpdate();
        }
    }
    void Awake()
    {
        // Replaces the static list so that effects registered under an earlier manager are no
        // longer ticked.
        effects = new List<ImpactEffect>(256);
    }
    void OnDestroy()
    {
        effects = new List<ImpactEffect>();
    }
}
