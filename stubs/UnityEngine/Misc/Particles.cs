// Stand-in for the engine's ParticleSystem (UnityEngine): a timer-based life cycle (play, emit, stop, particles age and die), nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public sealed partial class ParticleSystem : Component
    {
        // Settings (written through the module structs).
        private float durationField = 5f;
        private bool loopField = true;
        private bool playOnAwakeField = true;
        private float simulationSpeedField = 1f;
        private bool useUnscaledTimeField;
        private int maxParticlesField = 1000;
        private MinMaxCurve startDelayField = 0f;
        private MinMaxCurve startLifetimeField = 5f;
        private MinMaxCurve startSizeField = 1f;
        private MinMaxCurve startRotationField = 0f;
        private MinMaxGradient startColorField = Color.white;
        private ParticleSystemSimulationSpace simulationSpaceField;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTimeField = 10f;
        private Burst[] bursts = new Burst[0];

        // State.
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private bool emitting;
        [NonSerialized] private float timeField;
        [NonSerialized] private float emitAccumulator;
        [NonSerialized] private float lastSync = float.NaN;
        [NonSerialized] private readonly List<Particle> particles = new List<Particle>();
        [NonSerialized] private readonly System.Random random = new System.Random(1);

        public MainModule main { get { return new MainModule(this); } }

        // The engine plays a system with playOnAwake when its object becomes active, and clears it when it goes inactive.
        internal override void EngineEnable()
        {
            if (playOnAwakeField)
            {
                Play(false);
            }
        }

        internal override void EngineDisable()
        {
            Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying
        {
            get { Sync(); return playing && !paused; }
        }

        public bool isStopped
        {
            get { Sync(); return !playing && !paused; }
        }

        public bool isEmitting
        {
            get { Sync(); return playing && !paused && emitting; }
        }

        private float Now
        {
            get { return useUnscaledTimeField ? Time.unscaledTime : Time.time; }
        }

        /// <summary>Advances the system to the current engine time (the simulation runs lazily on reads).</summary>
        private void Sync()
        {
            float now = Now;
            if (float.IsNaN(lastSync))
            {
                lastSync = now;
                return;
            }
            float dt = now - lastSync;
            lastSync = now;
            if (dt > 0f && playing && !paused)
            {
                Advance(dt * simulationSpeedField);
            }
        }

        private void Advance(float dt)
        {
            while (dt > 0f)
            {
                float step = Math.Min(dt, 0.1f);
                dt -= step;
                Step(step);
            }
        }

        private void Step(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * dt;
                particles[i] = p;
            }

            if (emitting)
            {
                float delay = startDelayField.Evaluate(0f);
                float before = timeField;
                timeField += dt;
                float local = timeField - delay;
                if (local >= 0f)
                {
                    float cycleTime = durationField > 0f ? (loopField ? local % durationField : Math.Min(local, durationField)) : 0f;
                    if (emissionEnabled)
                    {
                        emitAccumulator += rateOverTimeField.Evaluate(cycleTime / Math.Max(durationField, 1e-5f)) * dt;
                        int n = (int)emitAccumulator;
                        if (n > 0)
                        {
                            emitAccumulator -= n;
                            EmitInternal(n);
                        }
                        float prevLocal = before - delay;
                        for (int b = 0; b < bursts.Length; b++)
                        {
                            float bt = bursts[b].time;
                            if (loopField && durationField > 0f)
                            {
                                float cycles = (float)Math.Floor(local / durationField);
                                bt += cycles * durationField;
                            }
                            if (bt > prevLocal && bt <= local || (prevLocal < 0f && bt == 0f && local >= 0f))
                            {
                                EmitInternal((int)bursts[b].count.Evaluate(0f));
                            }
                        }
                    }
                    if (!loopField && local >= durationField)
                    {
                        emitting = false;
                    }
                }
            }
            else
            {
                timeField += dt;
            }

            if (!emitting && particles.Count == 0)
            {
                playing = false;
                timeField = 0f;
            }
        }

        private void EmitInternal(int count)
        {
            var t = transform;
            Vector3 origin = t != null ? t.position : Vector3.zero;
            for (int i = 0; i < count && particles.Count < maxParticlesField; i++)
            {
                float life = startLifetimeField.Evaluate((float)random.NextDouble());
                var p = new Particle();
                p.position = simulationSpaceField == ParticleSystemSimulationSpace.World ? origin : Vector3.zero;
                p.velocity = Vector3.zero;
                p.startLifetime = life;
                p.remainingLifetime = life;
                p.startSize = startSizeField.Evaluate((float)random.NextDouble());
                p.startColor = startColorField.Evaluate((float)random.NextDouble());
                p.rotation = startRotationField.Evaluate((float)random.NextDouble()) * Mathf.Rad2Deg;
                p.randomSeed = (uint)random.Next();
                particles.Add(p);
            }
        }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (withChildren)
            {
                return GetComponentsInChildren<ParticleSystem>();
            }
            return new[] { this };
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.PlaySelf();
            }
        }

        private void PlaySelf()
        {
            Sync();
            if (paused)
            {
                paused = false;
                return;
            }
            if (!playing || !emitting)
            {
                if (!playing)
                {
                    timeField = 0f;
                }
                playing = true;
                emitting = true;
                emitAccumulator = 0f;
                if (timeField == 0f)
                {
                    // Bursts at time 0 fire on the first step.
                    timeField = -1e-6f;
                }
            }
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.Sync();
                ps.emitting = false;
                ps.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || ps.particles.Count == 0)
                {
                    ps.particles.Clear();
                    ps.playing = false;
                    ps.timeField = 0f;
                }
            }
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.Sync();
                if (ps.playing && (ps.emitting || ps.particles.Count > 0))
                {
                    return true;
                }
            }
            return false;
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            Simulate(t, withChildren, restart, true);
        }

        /// <summary>Runs the system for t seconds at once and leaves it paused, as the engine does.</summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.Sync();
                if (restart)
                {
                    ps.particles.Clear();
                    ps.playing = false;
                    ps.paused = false;
                    ps.timeField = 0f;
                }
                if (!ps.playing)
                {
                    ps.PlaySelf();
                }
                ps.paused = false;
                ps.Advance(t);
                if (ps.playing)
                {
                    ps.paused = true;
                }
            }
        }

        public partial struct MainModule
        {
            private readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public float duration { get { return ps.durationField; } set { ps.durationField = value; } }
            public bool loop { get { return ps.loopField; } set { ps.loopField = value; } }
            public MinMaxCurve startDelay { get { return ps.startDelayField; } set { ps.startDelayField = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetimeField; } set { ps.startLifetimeField = value; } }
            public MinMaxCurve startRotation { get { return ps.startRotationField; } set { ps.startRotationField = value; } }
            public MinMaxGradient startColor { get { return ps.startColorField; } set { ps.startColorField = value; } }
        }

        public partial struct EmissionModule
        {
            private readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rateOverTimeField; } set { ps.rateOverTimeField = value; } }

            public void SetBursts(Burst[] bursts)
            {
                SetBursts(bursts, bursts != null ? bursts.Length : 0);
            }

            public void SetBursts(Burst[] bursts, int size)
            {
                var copy = new Burst[Math.Max(0, size)];
                if (bursts != null) Array.Copy(bursts, copy, Math.Min(size, bursts.Length));
                ps.bursts = copy;
            }

        }

        public partial struct Burst
        {
            public Burst(float time, short count) : this(time, (MinMaxCurve)count)
            {
            }

            public Burst(float time, MinMaxCurve count) : this()
            {
                this.time = time;
                this.count = count;
                cycleCount = 1;
                repeatInterval = 0.01f;
                probability = 1f;
            }

            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
        }

        public partial struct MinMaxCurve
        {
            private ParticleSystemCurveMode modeField;
            private float minField;
            private float maxField;
            private float multiplierField;
            private AnimationCurve curveMinField;
            private AnimationCurve curveMaxField;

            public MinMaxCurve(float constant) : this()
            {
                modeField = ParticleSystemCurveMode.Constant;
                minField = constant;
                maxField = constant;
                multiplierField = 1f;
            }

            public ParticleSystemCurveMode mode { get { return modeField; } set { modeField = value; } }
            public float constant { get { return maxField; } set { maxField = value; } }
            public float constantMax { get { return maxField; } set { maxField = value; } }
            public AnimationCurve curve { get { return curveMaxField; } set { curveMaxField = value; } }
            public AnimationCurve curveMax { get { return curveMaxField; } set { curveMaxField = value; } }

            public float Evaluate(float time)
            {
                return Evaluate(time, 1f);
            }

            /// <summary>The value at a normalised time, lerping min to max by the random factor as the engine does.</summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (modeField)
                {
                    case ParticleSystemCurveMode.Constant:
                        return maxField;
                    case ParticleSystemCurveMode.TwoConstants:
                        return minField + (maxField - minField) * lerpFactor;
                    case ParticleSystemCurveMode.Curve:
                        return curveMaxField != null ? curveMaxField.Evaluate(time) * multiplierField : 0f;
                    default:
                        float a = curveMinField != null ? curveMinField.Evaluate(time) : 0f;
                        float b = curveMaxField != null ? curveMaxField.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * multiplierField;
                }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public partial struct MinMaxGradient
        {
            private ParticleSystemGradientMode modeField;
            private Color minColor;
            private Color maxColor;
            private Gradient minGradient;
            private Gradient maxGradient;

            public MinMaxGradient(Color color) : this()
            {
                modeField = ParticleSystemGradientMode.Color;
                minColor = color;
                maxColor = color;
            }

            public Color color { get { return maxColor; } set { maxColor = value; } }

            public Color Evaluate(float time)
            {
                return Evaluate(time, 1f);
            }

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (modeField)
                {
                    case ParticleSystemGradientMode.Color:
                        return maxColor;
                    case ParticleSystemGradientMode.TwoColors:
                        return Color.Lerp(minColor, maxColor, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        var a = minGradient != null ? minGradient.Evaluate(time) : Color.white;
                        var b = maxGradient != null ? maxGradient.Evaluate(time) : Color.white;
                        return Color.Lerp(a, b, lerpFactor);
                    default:
                        return maxGradient != null ? maxGradient.Evaluate(time) : Color.white;
                }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public uint randomSeed { get; set; }

        }
    }
}
