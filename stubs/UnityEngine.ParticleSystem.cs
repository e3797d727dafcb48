// Stand-in of the Unity engine's particle system, for building and running the project outside Unity: it holds the
// values of its modules (which write through to it, as Unity's module handles do) and whether it plays; no particles
// are simulated or drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors }

    public sealed partial class ParticleSystem : Component, ICloneState
    {
        float duration_ = 5f;
        MinMaxGradient startColor_ = Color.white;
        MinMaxCurve rateOverTime_ = 10f;
        Burst[] bursts_ = new Burst[0];

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.isPlaying = true; }
        public void Stop(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.isPlaying = false; }
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        void ICloneState.CopyStateTo(object target)
        {
            var ps = (ParticleSystem)target;
            ps.duration_ = duration_; ps.startColor_ = startColor_; ps.rateOverTime_ = rateOverTime_; ps.bursts_ = (Burst[])bursts_.Clone();
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Sets the duration even while the system is playing, unlike Unity, which refuses that
            /// change and logs an error.
            /// </summary>
            public float duration { get => ps.duration_; set => ps.duration_ = value; }
            public MinMaxGradient startColor { get => ps.startColor_; set => ps.startColor_ = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime_; set => ps.rateOverTime_ = value; }
            public int burstCount { get => ps.bursts_.Length; set => Array.Resize(ref ps.bursts_, value); }
            public Burst GetBurst(int index) => ps.bursts_[index];
            public void SetBurst(int index, Burst burst) => ps.bursts_[index] = burst;
        }

        [Serializable]
        public struct Burst
        {
            public float time;
            public short minCount;
            public short maxCount;
            public Burst(float time, short count) { this.time = time; minCount = maxCount = count; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
