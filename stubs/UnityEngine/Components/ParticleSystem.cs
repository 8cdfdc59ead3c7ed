// Stand-in for UnityEngine's ParticleSystem (the Unity engine cannot be had here): the system
// keeps its playing state and the module settings written through its module structs (which,
// as in Unity, write through to the system they came from); no particle is simulated or drawn,
// so the particle count is always 0.
using System;

namespace UnityEngine {
    public enum ParticleSystemCurveMode {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemSimulationSpace {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemStopBehavior {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component {
        public struct MinMaxCurve {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;
            private float m_CurveMultiplier;
            private AnimationCurve m_CurveMin;
            private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant) {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
                m_CurveMultiplier = 1f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max) {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 1f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_ConstantMin = 0f;
                m_ConstantMax = 0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = null;
                m_CurveMax = curve;
            }

            public static implicit operator MinMaxCurve(float constant) {
                return new MinMaxCurve(constant);
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
            public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }

            /// <summary>The value at a normalised time, with lerpFactor between the two bounds.</summary>
            public float Evaluate(float time, float lerpFactor) {
                switch (m_Mode) {
                    case ParticleSystemCurveMode.Constant:
                        return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                        return m_CurveMax == null ? 0f : m_CurveMax.Evaluate(time) * m_CurveMultiplier;
                    default: {
                        float min = m_CurveMin == null ? 0f : m_CurveMin.Evaluate(time);
                        float max = m_CurveMax == null ? 0f : m_CurveMax.Evaluate(time);
                        return Mathf.Lerp(min, max, lerpFactor) * m_CurveMultiplier;
                    }
                }
            }

            public float Evaluate(float time) {
                return Evaluate(time, 1f);
            }
        }

        private bool m_IsPlaying;
        private bool m_IsPaused;
        private bool m_IsEmitting;
        private float m_Time;

        // Settings the module structs write through to.
        internal bool m_VelocityEnabled;
        internal MinMaxCurve m_VelocityX;
        internal MinMaxCurve m_VelocityY;
        internal MinMaxCurve m_VelocityZ;
        internal ParticleSystemSimulationSpace m_VelocitySpace;
        internal bool m_EmissionEnabled = true;
        internal MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        internal MinMaxCurve m_RateOverDistance = new MinMaxCurve(0f);
        internal float m_Duration = 5f;
        internal bool m_Loop = true;
        internal MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        internal MinMaxCurve m_StartSpeed = new MinMaxCurve(5f);
        internal MinMaxCurve m_StartSize = new MinMaxCurve(1f);
        internal Color m_StartColor = Color.white;
        internal float m_SimulationSpeed = 1f;
        internal int m_MaxParticles = 1000;
        internal bool m_PlayOnAwake = true;
        internal ParticleSystemSimulationSpace m_SimulationSpace;

        public struct VelocityOverLifetimeModule {
            private readonly ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system) {
                m_System = system;
            }

            public bool enabled { get { return m_System.m_VelocityEnabled; } set { m_System.m_VelocityEnabled = value; } }
            public MinMaxCurve x { get { return m_System.m_VelocityX; } set { m_System.m_VelocityX = value; } }
            public MinMaxCurve y { get { return m_System.m_VelocityY; } set { m_System.m_VelocityY = value; } }
            public MinMaxCurve z { get { return m_System.m_VelocityZ; } set { m_System.m_VelocityZ = value; } }
            public ParticleSystemSimulationSpace space { get { return m_System.m_VelocitySpace; } set { m_System.m_VelocitySpace = value; } }
        }

        public struct EmissionModule {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) {
                m_System = system;
            }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return m_System.m_RateOverDistance; } set { m_System.m_RateOverDistance = value; } }
        }

        public struct MainModule {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) {
                m_System = system;
            }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public Color startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = Math.Max(0, value); } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_System.m_SimulationSpace; } set { m_System.m_SimulationSpace = value; } }
        }

        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return m_IsPlaying && !m_IsPaused; } }
        public bool isPaused { get { return m_IsPaused; } }
        public bool isStopped { get { return !m_IsPlaying && !m_IsPaused; } }
        public bool isEmitting { get { return m_IsEmitting; } }
        public int particleCount { get { return 0; } }
        public float time { get { return m_Time; } set { m_Time = Math.Max(0f, value); } }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

        private void ForSelfAndChildren(bool withChildren, Action<ParticleSystem> action) {
            action(this);
            if (withChildren) {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true)) {
                    if (!ReferenceEquals(child, this)) {
                        action(child);
                    }
                }
            }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren) {
            ForSelfAndChildren(withChildren, s => {
                s.m_IsPlaying = true;
                s.m_IsPaused = false;
                s.m_IsEmitting = true;
            });
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
            ForSelfAndChildren(withChildren, s => {
                s.m_IsPlaying = false;
                s.m_IsPaused = false;
                s.m_IsEmitting = false;
                s.m_Time = 0f;
            });
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren) {
            ForSelfAndChildren(withChildren, s => {
                if (s.m_IsPlaying) {
                    s.m_IsPaused = true;
                }
            });
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren) {
        }

        public new bool IsAlive() { return IsAlive(true); }

        /// <summary>Without particles, a system is alive while it plays.</summary>
        public new bool IsAlive(bool withChildren) {
            return m_IsPlaying;
        }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

        public void Simulate(float t, bool withChildren, bool restart) {
            ForSelfAndChildren(withChildren, s => {
                s.m_Time = restart ? t : s.m_Time + t;
                s.m_IsPaused = true;
            });
        }

        /// <summary>Particles are not simulated; emitting adds none.</summary>
        public void Emit(int count) {
        }
    }
}
