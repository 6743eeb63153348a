/*
 * Shows a countdown to the given next-quest time, recomputed every frame from the UTC clock.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class CooldownQuestItem : MonoBehaviour
    {
        [SerializeField]
        private Text m_cooldownText = null;

        private DateTimeOffset m_nextQuestTime;

        public void Init(DateTimeOffset nextQuestTime)
        {
            m_nextQuestTime = nextQuestTime;
        }

        void Update()
        {
            TimeSpan span = m_nextQuestTime - DateTimeOffset.UtcNow;
            // Only the hours component is shown, so whole days drop out: 1 day 2 h 5 min 9 s reads
            // "2:05:09".
            m_cooldownText.text = $"{span.Hours}:{span.Minutes:D2}:{span.Seconds:D2}";
        }
    }
}
