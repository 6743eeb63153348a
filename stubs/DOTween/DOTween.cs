// Stand-in for DOTween (DG.Tweening): tweens, sequences, their settings and callbacks. A hidden runner object
// steps them on the engine stand-in's frame loop (scaled time); each moves its value from start to end over its
// duration along its ease, honouring delay and loops. Tweens whose target object is destroyed are killed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InSine, OutQuad, InOutQuad, InOutCubic, InQuart, OutQuart, InCirc, OutCirc, OutBack, OutBounce }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal float m_duration, m_delay, m_position;
        internal int m_loops = 1;
        internal LoopType m_loopType;
        internal Ease m_ease = Ease.OutQuad;
        internal Func<float, float> m_curve;
        internal bool m_autoKill = true, m_playing = true, m_started, m_complete, m_killed;
        internal TweenCallback m_onUpdate, m_onComplete;
        internal object m_target;
        public float easeOvershootOrAmplitude = 1.70158f, easePeriod;

        internal Tween() { DOTween.Add(this); }

        internal float FullDuration { get { return m_loops < 0 ? float.PositiveInfinity : m_delay + m_duration * m_loops; } }

        internal virtual void Startup() { }

        /// <summary>Sets the value for the eased fraction k of one loop.</summary>
        internal abstract void Apply(float k);

        /// <summary>Moves the tween to a time from its creation (delay included), firing its callbacks.</summary>
        internal void Goto(float position)
        {
            if (m_killed || m_complete) return;
            if (m_target is UnityEngine.Object o && !o) { Kill(false); return; }
            m_position = position;
            float t = position - m_delay;
            if (t < 0f) return;
            if (!m_started) { m_started = true; Startup(); }
            bool done = m_loops >= 0 && t >= m_duration * m_loops;
            int loop = done ? m_loops - 1 : (int)(t / m_duration);
            float f = done ? 1f : t / m_duration - loop;
            if (m_loopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            Apply(m_curve != null ? m_curve(f) : DOTween.Evaluate(m_ease, f, easeOvershootOrAmplitude));
            m_onUpdate?.Invoke();
            if (!done) return;
            m_complete = true;
            m_onComplete?.Invoke();
            if (m_autoKill) m_killed = true;
        }

        internal void Kill(bool complete)
        {
            if (complete && !m_complete && !m_killed && m_loops >= 0) Goto(FullDuration);
            m_killed = true;
        }

        /// <summary>A yield instruction that ends once the tween has completed or been killed.</summary>
        public YieldInstruction WaitForCompletion() { return DOTween.Runner.StartCoroutine(WaitFor()); }

        IEnumerator WaitFor()
        {
            while (!m_complete && !m_killed) yield return null;
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> m_startup;
        Action<float> m_apply;

        /// <summary>startup reads the start value when the tween starts and returns the setter for a fraction.</summary>
        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            m_target = target;
            m_duration = duration;
            m_startup = startup;
        }

        internal override void Startup() { m_apply = m_startup(); }

        internal override void Apply(float k) { m_apply(k); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> m_items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { m_ease = Ease.Linear; }

        /// <summary>Adds a tween that starts when everything before it has ended.</summary>
        public Sequence Append(Tween t)
        {
            DOTween.s_tweens.Remove(t);
            m_items.Add(new KeyValuePair<float, Tween>(m_duration, t));
            m_duration += t.FullDuration;
            return this;
        }

        internal override void Apply(float k)
        {
            float p = k * m_duration;
            foreach (var item in m_items)
                if (p >= item.Key) item.Value.Goto(p - item.Key);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenRunner s_runner;

        /// <summary>The hidden object that steps the tweens; made again (with a fresh list) after the engine is reset.</summary>
        internal static DOTweenRunner Runner
        {
            get
            {
                if (!s_runner)
                {
                    s_tweens.Clear();
                    var go = new GameObject("[DOTween]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    s_runner = go.AddComponent<DOTweenRunner>();
                }
                return s_runner;
            }
        }

        internal static void Add(Tween t)
        {
            _ = Runner;
            s_tweens.Add(t);
        }

        internal static void Step(float dt)
        {
            foreach (var t in s_tweens.ToArray())
                if (t.m_playing) t.Goto(t.m_position + dt);
            s_tweens.RemoveAll(t => t.m_killed);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new Tweener(null, duration, () =>
            {
                int s = getter();
                return k => setter((int)Math.Round(s + (endValue - s) * k));
            });
        }

        public static Sequence Sequence() { return new Sequence(); }

        /// <summary>Kills the tweens of a target; with complete, they jump to their end first. Returns how many.</summary>
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in s_tweens.ToArray())
                if (!t.m_killed && Equals(t.m_target, target)) { t.Kill(complete); n++; }
            s_tweens.RemoveAll(t => t.m_killed);
            return n;
        }

        /// <summary>The eased fraction; overshoot is how far Back eases go past the end.</summary>
        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - (float)Math.Pow(1f - t, 4);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.OutBack: return 1f + (overshoot + 1f) * (float)Math.Pow(t - 1f, 3) + overshoot * (t - 1f) * (t - 1f);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back once the delay has passed; ignoreTimeScale is not honoured, the stand-in steps scaled time.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return new Tweener(null, 0f, () => k => { }).SetDelay(delay).OnComplete(callback);
        }
    }

    sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() { DOTween.Step(Time.deltaTime); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; t.m_curve = null; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.m_autoKill = autoKillOnCompletion; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.m_onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action; return t; }

        /// <summary>loops -1 repeats for ever; Yoyo plays every other loop backwards.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.m_loops = loops;
            t.m_loopType = loopType;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.m_playing = true; return t; }
    }
}
