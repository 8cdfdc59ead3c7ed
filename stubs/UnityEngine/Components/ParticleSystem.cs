// Stand-in for UnityEngine's ParticleSystem (the Unity engine cannot be had here): the system
// keeps the settings written through its velocity module (which, as in Unity, writes through to
// the system it came from); no particle is simulated or drawn, so stopping and pausing change
// nothing.

namespace UnityEngine {
    public enum ParticleSystemStopBehavior {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component {
        public struct MinMaxCurve {
            public MinMaxCurve(float constant) {
            }
        }

        internal MinMaxCurve m_VelocityX;
        internal MinMaxCurve m_VelocityY;
        internal MinMaxCurve m_VelocityZ;

        public struct VelocityOverLifetimeModule {
            private readonly ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system) {
                m_System = system;
            }

            public MinMaxCurve x { get { return m_System.m_VelocityX; } set { m_System.m_VelocityX = value; } }
            public MinMaxCurve y { get { return m_System.m_VelocityY; } set { m_System.m_VelocityY = value; } }
            public MinMaxCurve z { get { return m_System.m_VelocityZ; } set { m_System.m_VelocityZ = value; } }
        }

        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren) {
        }
    }
}
