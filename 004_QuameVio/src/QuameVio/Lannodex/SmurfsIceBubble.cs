/*
 * Ice bubble that stays colorless until a neighbor is popped by a match, then reveals itself in a
 * color taken from that neighbor or from the last thrown bubble. A reveal is scheduled with a
 * delay and polled in Update. While it is pending, the bubble holds a lock in the SmurfBoard's
 * TurnLocks under a key unique to this instance; revealing or despawning releases it. Each reveal
 * schedules its unrevealed ice neighbors on the back layer with the same color, so the color
 * spreads outward one interval per ring.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A bubble that takes on a color when a neighboring bubble is popped by a match
    /// </summary>
    public class SmurfsIceBubble : BaseBubble, IHandleBubblePop, IHandleBubbleThrown
    {
        [SerializeField]
        private ColorGameObjectPlacement[] artPrefabPairs;
        private Dictionary<BubbleColorMask, ColorGameObjectPlacement> m_artPrefabs = null;
        protected Dictionary<BubbleColorMask, ColorGameObjectPlacement> artPrefabs
        {
            get
            {
                // Built once on first use from the serialized pairs; two pairs with the same color
                // make Dictionary.Add throw.
                if(m_artPrefabs == null)
                {
                    m_artPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPlacement>();

                    foreach(ColorGameObjectPlacement prefabPair in artPrefabPairs)
                    {
                        m_artPrefabs.Add(prefabPair.color, prefabPair);
                    }
                }
                return m_artPrefabs;
            }
        }

        [SerializeField]
        private GameObject m_shiftEffectPrefab;
        [SerializeField]
        private AudioClip m_revealSFX;

        [SerializeField]
        private float m_revealDelay;
        [SerializeField]
        private float m_revealInterval = 0.1f;

        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return base.bubbleColorMask;
            }
            set
            {

                BubbleColorMask prevColor = base.bubbleColorMask;
                base.bubbleColorMask = value;
                // Art is swapped only when the color actually changes; a color with no prefab pair
                // logs a warning and clears the art.
                if(prevColor != bubbleColorMask)
                {
                    if (artPrefabs.ContainsKey(bubbleColorMask))
                    {
                        SetArt(artPrefabs[bubbleColorMask].gameObject, artPrefabs[bubbleColorMask].placement);
                    }
                    else
                    {
                        LogIt.Warn(this, "Not setting art because we don't understand bubbleColorMask " + bubbleColorMask.ToString());
                        SetArt(null,null);
                    }
                }
                
            }
        }

        public bool isRevealed { get; private set; }


        private bool m_isScheduledToReveal;
        private float m_scheduleStartTime;
        private float m_scheduleDelay;
        private BubbleColorMask m_scheduledRevealColor;

        private BubbleColorMask m_lastThrownColor;
        
        private bool m_lockedBoard = false;
        private string m_boardLockKey = null;

        private VectorHex[] neighborIndices = new VectorHex[]
        {
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex()
        };


        public override void OnSpawn()
        {
            base.OnSpawn();
            m_lockedBoard = false;
            // Type name plus instance ID gives each ice bubble its own lock key, so locks held by
            // different bubbles do not collide.
            m_boardLockKey = this.GetType().ToString() + this.GetInstanceID().ToString();
            bubbleColorMask = BubbleColorMask.colorless;
            isRevealed = false;
            m_isScheduledToReveal = false;

            // Art is set here explicitly because assigning colorless above changes nothing in the
            // setter when the bubble was already colorless.
            if (artPrefabs.ContainsKey(bubbleColorMask))
            {
                SetArt(artPrefabs[bubbleColorMask].gameObject, artPrefabs[bubbleColorMask].placement);
            }
            else
            {
                LogIt.Warn(this, "Not setting art because we don't understand bubbleColorMask " + bubbleColorMask.ToString());
                SetArt(null,null);
            }
        }

        public override void OnDespawn()
        {
            // Releases a pending lock so a bubble despawned before revealing does not leave its
            // key in the board's locks.
            if (m_lockedBoard)
            {
                UnlockBoard();
            }
            base.OnDespawn();
        }
        //if a neighbor pops then schedule this to reveal itself
        public void OnBubblePopped(IBubble bubble)
        {
            if (bubble == (IBubble)this)
            {
                return;
            }

            if (!isPoppable)
            {
                return;
            }

            // Only a neighbor popped by a match counts; pops by other causes, or of this bubble
            // itself, are ignored.
            Position.GetNeighborsNonAlloc(neighborIndices);
            foreach (VectorHex index in neighborIndices)
            {
                if (bubble.col == index.col && bubble.row == index.row)
                {
                    if (bubble.wasPoppedBy == PopCondition.Match)
                    {
                        OnAdjacentBubblePopped(bubble);
                        return;
                    }
                }
            }
        }
        public void OnBubblePopEnded(IBubble bubble)
        {

        }
        public void OnBubbleThrown(IBubble bubble)
        {
            // Remembered for multicolored pops, where the thrown color decides which color to
            // reveal.
            m_lastThrownColor = bubble.bubbleColorMask;
        }


        //pick the reveal color from the popped bubble, or from the last thrown bubble when the popped one has several colors
        protected void OnAdjacentBubblePopped(IBubble bubble)
        {
            if(bubble is RainbowRockBubble)
            {
                return;
            }

            if (!isRevealed)
            {
                if (bubble.bubbleColorMask.IsSingleColor())
                {
                    ScheduleReveal(bubble.bubbleColorMask, m_revealDelay);
                }
                else if (bubble.bubbleColorMask.HasMultipleColors())
                {
                  
                    if (m_lastThrownColor.IsSingleColor())
                    {
                        ScheduleReveal(m_lastThrownColor, m_revealDelay);
                    }
                    else if (m_lastThrownColor.HasMultipleColors())
                    {
                        // For example, a popped red|blue bubble with a last thrown red|yellow
                        // bubble intersects to red. If the intersection holds several colors, one
                        // is picked at random; if it is empty, nothing is scheduled.
                        BubbleColorMask intersection = m_lastThrownColor & bubble.bubbleColorMask;
                        if (intersection.IsSingleColor())
                        {
                            ScheduleReveal( intersection, m_revealDelay);
                        }
                        else if(intersection.HasMultipleColors())
                        {
                            List<BubbleColorMask> maskList = new List<BubbleColorMask>(intersection.GetEnumerable());
                            BubbleColorMask mask = maskList[Random.Range(0, maskList.Count)];
                            ScheduleReveal(mask, m_revealDelay);
                        }
                    }
                }
            }
        }

        public void ScheduleReveal(BubbleColorMask color, float delay)
        {
            if (isRevealed)
            {
                return;
            }

            // A pending reveal is replaced only if the new one is due no later. For example, a
            // reveal scheduled at time 10 with delay 0.5 is due at 10.5. A call at 10.2 with delay
            // 0.1 is due at 10.3, so it replaces both the schedule and its color.
            if (m_isScheduledToReveal)
            {
                if (Time.time + delay > m_scheduleStartTime + m_scheduleDelay)
                {
                    return;
                }
            }

            m_isScheduledToReveal = true;
            m_scheduleStartTime = Time.time;
            m_scheduleDelay = delay;
            
            m_scheduledRevealColor = color;


            // The lock is taken once per pending reveal and kept through rescheduling until Reveal
            // or OnDespawn releases it.
            if (!m_lockedBoard)
            {
                LockBoard();
            }
        }
        private void Reveal()
        {
            if (isRevealed)
            {
                return;
            }

            m_isScheduledToReveal = false;
            isRevealed = true;
            
            bubbleColorMask = m_scheduledRevealColor;
            PlayFX();

            if (m_lockedBoard)
            {
                UnlockBoard();
            }

            // Spreads the reveal: each unrevealed ice bubble on the back layer next to this one is
            // scheduled with the same color after m_revealInterval. ScheduleReveal ignores this if
            // that bubble already has a reveal due sooner.
            Position.GetNeighborsNonAlloc(neighborIndices);
            for (int i = 0; i < neighborIndices.Length; i++)
            {
                SmurfsIceBubble bubble = board.GetCell(neighborIndices[i].col, neighborIndices[i].row, (int)BubbleLayers.back) as SmurfsIceBubble;
                if(bubble != null && !bubble.isRevealed)
                {
                    bubble.ScheduleReveal(m_scheduledRevealColor, m_revealInterval);
                }
            }
        }
        private void Update()
        {
            if (!isRevealed)
            {
                if (m_isScheduledToReveal)
                {
                    // Reveals on the first frame at or after the due time, so the actual delay is
                    // rounded up to a frame boundary.
                    if (Time.time >= m_scheduleStartTime + m_scheduleDelay)
                    {
                        Reveal();
                    }
                }
            }
        }

        private void PlayFX()
        {
            //Instantiate the pop effect
            GameObject popEffect = PoolManager.GetInstance(m_shiftEffectPrefab);

            // The effect is parented to this bubble and its local transform reset, so it plays
            // centered on the bubble whatever state the pooled instance was in.
            popEffect.transform.parent = gameObject.transform;
            popEffect.transform.localPosition = Vector3.zero;
            popEffect.transform.localScale = Vector3.one;
            popEffect.transform.localRotation = Quaternion.identity;

            //Play the pop SFX
            if (m_revealSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_revealSFX);
            }
        }

        private void LockBoard()
        {
            SmurfBoard mivilinBoard = board as SmurfBoard;
            // Assumes the board is a SmurfBoard; any other board type leaves this null and the
            // next line throws.
            mivilinBoard.TurnLocks.Add(m_boardLockKey);
            m_lockedBoard = true;
        }
        private void UnlockBoard()
        {
            // Uses the same per-instance key as LockBoard, so only this bubble's lock is removed.
            SmurfBoard mivilinBoard = board as SmurfBoard;
            mivilinBoard.TurnLocks.Remove(m_boardLockKey);
            m_lockedBoard = false;
        }
    }
}
