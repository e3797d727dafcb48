/*
 * A pooled impact effect. On Awake it caches each child particle system's emission rate, bursts
 * and start color, so later calls scale and recolor from these authored values instead of from
 * values already changed. A container hands the effect out and calls ApplyQuality, and the pool
 * manager then calls Activate and ticks ImpactEffectUpdate each physics step. When the effect's
 * life in ticks runs out, Deactivate returns it to the container. Colors are rebuilt from the
 * cached defaults on every activation, so a tint from an earlier use does not build up.
 */
using UnityEngine;

/// <summary>
/// Per-call color overrides; a null options object, or both flags off, leaves the cached start
/// colors in place.
/// </summary>
[System.Serializable]
public class ImpactEffectOptions
{
    public bool OverrideColor;
    public Gradient ParticleGradient;

    public bool OverrideTint;
    public Color TintColor1;
    public Color TintColor2;
}
/// <summary>
/// This is an imapct effect that makes debris/particles and chains to an audiosource to play a sound.
/// </summary>
public class ImpactEffect : MonoBehaviour
{
    /// <summary>
    /// Lifetime counted in ImpactEffectUpdate calls, which the pool manager makes once per
    /// FixedUpdate, so 60 lasts 60 physics steps.
    /// </summary>
    public int ImpactEffectDuration = 60;
    public ParticleSystem MainParticleSystem;
    public GameObject MainGameObject;
    public Transform MainTransform;
    public RandomPitch MainAudioSource;
    /// <summary>
    /// Guards Deactivate so the container takes the effect back only once per activation, even if
    /// Deactivate runs again.
    /// </summary>
    bool EffectActive;
    int life;
    ParticleSystem[] particleSystems;
    float[] defaultRates;
    ParticleSystem.Burst[][] defaultBursts;
    ParticleSystem.MinMaxGradient[] defaultStartColors;

    /// <summary>
    /// Position in the pool manager's static list, kept current by its swap-remove.
    /// </summary>
    internal int listIndex;

    /// <summary>
    /// Cache the default particle systemsettings
    /// </summary>

    private void Awake()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();

        defaultRates = new float[particleSystems.Length];
        defaultBursts = new ParticleSystem.Burst[particleSystems.Length][];
        defaultStartColors = new ParticleSystem.MinMaxGradient[particleSystems.Length];

        for (int i = 0; i < particleSystems.Length; i++)
        {
            // Cached before any ApplyQuality call, so scaling always starts from the authored
            // values.
            CacheParticleSystem(particleSystems[i], i);

            var main = particleSystems[i].main;
            defaultStartColors[i] = main.startColor;
        }
    }
    public void ImpactEffectUpdate()
    {
        life--;

        if (life <= 0)
        {
            Deactivate();
        }
    }
    public ImpactEffectContainer Container { get; set; }
    /// <summary>
    /// Activatemethod starts the particle system and the audio
    /// </summary>
    public void Activate(ImpactEffectOptions options = null)
    {
        EffectActive = true;
        // Resetting life here lets a recycled effect, even one that is still active, run its full
        // duration again.
        life = ImpactEffectDuration;

        ApplyColorOptions(options);

        if (MainAudioSource)
        {
            MainAudioSource.Play();
        }
        MainParticleSystem.Play();

    }
    /// <summary>
    /// Deactivatemethod stops the particle system
    /// </summary>
    public void Deactivate()
    {
        if (EffectActive)
        {
            EffectActive = false;
            // Hands this instance back to the container that created it, which also removes it
            // from the pool manager's update list.
            Container.MakeInactive(this);
        }
        // Stop runs even when the effect is already inactive.
        MainParticleSystem.Stop();
    }

    void CacheParticleSystem(ParticleSystem ps, int index = -1)
    {
        var emission = ps.emission;

        // Only the constant part of rateOverTime is kept, and ScaleParticleSystem later writes
        // back a plain constant.
        defaultRates[index] = emission.rateOverTime.constant;

        int burstCount = emission.burstCount;
        ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[burstCount];

        for (int j = 0; j < burstCount; j++)
        {
            bursts[j] = emission.GetBurst(j);
        }

        defaultBursts[index] = bursts;
    }
    public void ApplyQuality(float multiplier)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            ScaleParticleSystem(
                particleSystems[i],
                multiplier,
                defaultRates[i],
                defaultBursts[i]
            );
        }
    }
    void ScaleParticleSystem(ParticleSystem ps, float multiplier, float defaultRate, ParticleSystem.Burst[] defaultBurstData)
    {
        var emission = ps.emission;
        // For example, a default rate of 20 with a multiplier of 0.5 becomes 10.
        emission.rateOverTime = defaultRate * multiplier;

        for (int i = 0; i < defaultBurstData.Length; i++)
        {
            var burst = defaultBurstData[i];

            // For example, a burst of 3 to 5 at a multiplier of 0.25 rounds to 1 and 1.
            short newMin = (short)Mathf.RoundToInt(burst.minCount * multiplier);
            short newMax = (short)Mathf.RoundToInt(burst.maxCount * multiplier);

            // At least one particle per burst survives, even at the container's lowest multiplier
            // of 0.01.
            newMin = (short)Mathf.Max(newMin, 1);
            newMax = (short)Mathf.Max(newMax, 1);

            burst.minCount = newMin;
            burst.maxCount = newMax;

            // Burst values are struct copies, so the change only takes effect when written back
            // through SetBurst.
            emission.SetBurst(i, burst);
        }
    }

    void ApplyColorOptions(ImpactEffectOptions options)
    {
        // A gradient override needs both the flag and a non-null gradient; otherwise the cached
        // default color is used.
        bool hasGradient = options != null && options.OverrideColor && options.ParticleGradient != null;
        bool hasTint = options != null && options.OverrideTint;

        // Compute a random lerp factor between TintColor1 and TintColor2
        Color tintColor = Color.white;
        if (hasTint)
        {
            // One tint is drawn per activation and shared by every child particle system.
            float t = UnityEngine.Random.value;
            tintColor = Color.Lerp(options.TintColor1, options.TintColor2, t);
        }

        for (int i = 0; i < particleSystems.Length; i++)
        {
            var main = particleSystems[i].main;

            // Start from the gradient override or the cached default
            ParticleSystem.MinMaxGradient source;
            if (hasGradient)
            {
                source = new ParticleSystem.MinMaxGradient(options.ParticleGradient);
            }
            else
            {
                source = defaultStartColors[i];
            }

            if (hasTint)
            {
                // Bake the tint into the source before applying it, preserving the original mode.
                if (source.mode == ParticleSystemGradientMode.Color)
                {
                    // Colors multiply per channel, alpha included; for example, red (1,0,0) times
                    // a tint of (0.5,0.5,0.5) gives (0.5,0,0).
                    main.startColor = source.color * tintColor;
                }
                else if (source.mode == ParticleSystemGradientMode.TwoColors)
                {
                    main.startColor = new ParticleSystem.MinMaxGradient(
                        source.colorMin * tintColor,
                        source.colorMax * tintColor);
                }
                else
                {
                    // Gradient mode — can't bake a multiply into a gradient without heavier
                    // remapping, so fall back to applying it as-is.
                    main.startColor = source;
                }
            }
            else
            {
                main.startColor = source;
            }
        }
    }
}
