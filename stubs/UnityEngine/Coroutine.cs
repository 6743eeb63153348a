// Stand-in for the Unity engine: Coroutine and the yield instructions (WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction, AsyncOperation), run by
// the stand-in's frame loop. Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// AsyncOperation (63)
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// An operation whose m_isDone is never replaced reports done at once in this stub. In
        /// Unity, isDone stays false until the work has finished.
        /// </summary>
        internal Func<bool> m_isDone = () => true;

        public bool isDone { get { return m_isDone(); } }
    }

    /// <summary>A running coroutine: a stack of enumerators and the condition it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        Func<bool> m_wait;
        PlayerLoop.Phase m_phase = PlayerLoop.Phase.Update;
        int m_readyFrame;
        internal string m_methodName;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
            PlayerLoop.AddCoroutine(this);
        }

        internal bool Runs(IEnumerator routine) { return !m_done && m_stack.Contains(routine); }

        internal void Stop()
        {
            m_done = true;
            m_owner?.m_coroutines.Remove(this);
        }

        /// <summary>Resumes the coroutine if its wait is over in this phase; returns false once it has ended.</summary>
        internal bool Step(PlayerLoop.Phase phase)
        {
            if (m_done) return false;
            if (!m_owner || !m_owner.gameObject.activeInHierarchy) { Stop(); return false; }
            if (phase != PlayerLoop.Phase.Immediate)
            {
                if (phase != m_phase || Time.frameCount < m_readyFrame) return true;
                if (m_wait != null && !m_wait()) return true;
            }
            m_wait = null;
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    Stop();
                    return false;
                }
                if (m_done) return false;
                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }
                if (!Wait(top.Current)) continue;
                return true;
            }
            Stop();
            return false;
        }

        /// <summary>Sets what the coroutine waits on; false means "resume at once" (a nested enumerator was pushed).</summary>
        bool Wait(object current)
        {
            m_phase = PlayerLoop.Phase.Update;
            m_readyFrame = Time.frameCount + (PlayerLoop.CurrentPhase >= PlayerLoop.Phase.Update ? 1 : 0);
            switch (current)
            {
                case null:
                    return true;
                case WaitForSeconds ws:
                    float until = Time.time + ws.m_Seconds;
                    m_wait = () => Time.time >= until;
                    return true;
                case WaitForEndOfFrame _:
                    m_phase = PlayerLoop.Phase.EndOfFrame;
                    m_readyFrame = Time.frameCount;
                    return true;
                case WaitForFixedUpdate _:
                    m_phase = PlayerLoop.Phase.FixedUpdate;
                    return true;
                case Coroutine other:
                    m_wait = () => other.m_done;
                    m_readyFrame = Time.frameCount;
                    return !other.m_done || WaitFrame();
                case AsyncOperation op:
                    m_wait = () => op.isDone;
                    return true;
                case IEnumerator nested:
                    m_stack.Push(nested);
                    return false;
                default:
                    return true;
            }
        }

        bool WaitFrame() { m_wait = null; return true; }
    }
}
