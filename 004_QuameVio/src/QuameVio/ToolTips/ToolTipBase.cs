/*
 * Base tooltip that, once opened, runs a coroutine which over `lifetime` seconds fades its
 * CanvasGroup from 1 to 0 and moves it upward by `range`. It raises OnOpen when opened and OnTic
 * on each frame of the run. Positions are read and written in local or world space according to
 * useLocalSpace, and subclasses may override Open, OpenAt and OnClean.
 */
using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.ToolTips
{
    [AddComponentMenu("QuameVio/UI/Tool Tip Base")]
    public class ToolTipBase : MonoBehaviour
    {
        [SerializeField] protected CanvasGroup parentCanvasGroup;
        [SerializeField] protected float lifetime;
        [SerializeField] protected float range;
        [SerializeField] protected bool useLocalSpace = false;

        public event Action OnOpen;
        public event Action OnTic;

        private Coroutine m_coroutine;
        private float m_ending;
        private float m_travel;
        private float m_fade;
        /// <summary>
        /// This is the time the last opening ends; ToolTipService.CleanToolTips compares it to
        /// decide which instances to destroy.
        /// </summary>
        public float lastUse
        {
            get { return m_ending; }
        }

        private Vector3 position
        {
            get { return useLocalSpace ? transform.localPosition : transform.position; }
            set
            {
                if (useLocalSpace) transform.localPosition = value;
                else transform.position = value;
            }
        }

        [ContextMenu("TestOpen")]
        void Test()
        {
            OpenAt(position);
        }

        public void Clean()
        {
            // Dropping all subscribers here means any listener must subscribe again after a clean.
            OnOpen = null;
            OnTic = null;
            OnClean();
        }

        public virtual void OnClean()
        {
        }

        public virtual void Open() { OpenAt(position); }
        public virtual void OpenAt(Vector3 startPosition)
        {
            // The earlier run is stopped so that two loops never fade and move the same tooltip at
            // once.
            if (null != m_coroutine)
                StopCoroutine(m_coroutine);

            parentCanvasGroup.alpha = 1;
            position = startPosition;
            // Rates are per second: lifetime 2 with range 50 gives a rise of 25 units/s and a fade
            // of 0.5 alpha/s.
            m_ending = Time.time + lifetime;
            m_travel = range / lifetime;
            m_fade = 1f / lifetime;
            m_coroutine = StartCoroutine(RunCycle());

            if (null != OnOpen)
                OnOpen();
        }

        private IEnumerator RunCycle()
        {
            while (Time.time <= m_ending)
            {
                parentCanvasGroup.alpha -= m_fade * Time.deltaTime;
                position += Vector3.up * m_travel * Time.deltaTime;

                if (null != OnTic)
                    OnTic();

                yield return new WaitForEndOfFrame();
            }

            // Alpha is forced to exactly 0, since the per-frame subtraction can stop with a little
            // alpha left.
            parentCanvasGroup.alpha = 0;
        }
    }
}
