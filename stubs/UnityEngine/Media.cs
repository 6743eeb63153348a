// Stand-in for the Unity engine's AudioClip, AudioSource and ParticleSystem: they hold the state the code sets and
// reads. No sound is made and no particle is drawn; a played source or particle system counts as playing for its
// length in game time (a looping one until stopped). Not the engine: a plain host that lets the game's code run
// headless.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum AudioType { UNKNOWN = 0, MPEG = 13 }

    public sealed class AudioClip : Object
    {
        [SerializeField] internal float m_length;
        public float length { get { return m_length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_audioClip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Loop;
        float m_startTime = -1f;

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get; set; }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public bool isPlaying
        {
            get { return m_startTime >= 0f && m_audioClip != null && (m_Loop || Time.time < m_startTime + m_audioClip.length); }
        }

        public void Play() { m_startTime = Time.time; }
        public void Stop() { m_startTime = -1f; }
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] internal float m_duration = 5f;
        [SerializeField] internal bool m_looping = true;
        [SerializeField] internal MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        [SerializeField] internal ParticleSystemSimulationSpace m_simulationSpace;
        internal Transform m_customSimulationSpace;
        float m_startTime = -1f;

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return m_startTime >= 0f && (m_looping || Time.time < m_startTime + m_duration); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren) { ForEach(withChildren, p => p.m_startTime = Time.time); }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        /// <summary>
        /// stopBehavior is ignored and both values only end playing; Unity also removes live
        /// particles for StopEmittingAndClear.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { ForEach(withChildren, p => p.m_startTime = -1f); }

        /// <summary>
        /// No particles are held, so both Clear overloads do nothing and leave isPlaying as it was.
        /// </summary>
        public void Clear() { }

        public void Clear(bool withChildren) { }

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
        }

        /// <summary>A view onto the system's main settings; setting through a copy changes the system, as in the engine.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }

            public float duration { get { return m_system.m_duration; } set { m_system.m_duration = value; } }
            public bool loop { get { return m_system.m_looping; } set { m_system.m_looping = value; } }
            public MinMaxGradient startColor { get { return m_system.m_startColor; } set { m_system.m_startColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_system.m_simulationSpace; } set { m_system.m_simulationSpace = value; } }
            public Transform customSimulationSpace { get { return m_system.m_customSimulationSpace; } set { m_system.m_customSimulationSpace = value; } }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] Color m_ColorMin;
            [SerializeField] Color m_ColorMax;

            public MinMaxGradient(Color color) { m_ColorMin = m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) { m_ColorMin = min; m_ColorMax = max; }

            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
