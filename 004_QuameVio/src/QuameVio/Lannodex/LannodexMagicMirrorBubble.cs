/*
 * Layer-1 bubble that sits over the layer-0 bubble in its cell (the affected bubble), reads that
 * bubble's colour and rewrites it. When a ColoredBubble or TripleDentGumBubble lands next to it,
 * or a neighbour pops by Match, it recolours the affected bubble to another colour on the board,
 * at most once per turn. After a recolour it plays a swap animation, locks the board for a fixed
 * wait and then activates the affected bubble. Pop and drop spread between the mirror and the
 * affected bubble through event subscriptions that the affectedBubble setter manages. Update finds
 * the affected bubble again when it is missing and keeps the animator colour matched to the
 * current colour.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMagicMirrorBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, IHandleBubbleLanded, IHandleZOrderOnBoard
    {
        /// <summary>
        /// Layer 1 puts the mirror above the layer-0 bubble that GetCell(Position, 0) returns.
        /// </summary>
        private const int LAYER = 1;

        [SerializeField] private GameObject m_artPrefab;

        [SerializeField] AudioClip morphSfx;
        [SerializeField] TextMesh randomBubbleText;
        /// <summary>
        /// Static, so all mirrors share one throttle. Two mirrors recolouring in the same frame
        /// play the morph sound once.
        /// </summary>
        private static float m_timeLastFoundEffectPlayed = 0; //to limit spammy sfx
        /// <summary>
        /// Also used as the length of the swap animation in UpdateArtRoutine.
        /// </summary>
        const float timeBetweenSoundEffects = .35f;

        /// <summary>
        /// Incremented by every OnTurnStart and reset on spawn; it keys the board-colour cache.
        /// </summary>
        int turnCount = 0;

        List<BubbleColorMask> colorSequence;
        /// <summary>
        /// Reset at each turn start and set by RerollColor to limit it to one recolour.
        /// </summary>
        bool hasRolledThisTurn;
		/// <summary>
		/// Cache of board colours for this mirror, keyed on turnCount.
		/// </summary>
		int lastUpdated = -1;
        BubbleColorMask cachedBubbleColorsOnBoard;

        IBubble m_affectedBubble;
        Animator m_artEffectAnimator;
        /// <summary>
        /// Values written to the animator's Color parameter; GetAnimatorInt maps each single colour
        /// to one of them.
        /// </summary>
        const int AnimatorDefault = 0;
        const int AnimatorBlue = 1;
        const int AnimatorYellow = 2 ;
        const int AnimatorGreen = 3;
        const int AnimatorPurple = 4 ;
        const int AnimatorRed = 5;
        const int AnimatorTeal = 6;
        const string AnimatorColorKey = "Color";
        const string AnimatorSwappingKey = "Swaping";

        /// <summary>
        /// Stops overlapping UpdateArtRoutine coroutines; Update also skips its colour check while
        /// this is set.
        /// </summary>
        bool m_isAnimating;

        private readonly VectorHex[] neighborIndices = new VectorHex[6];

        public override int layer { get { return LAYER; } }

        /// <summary>
        /// The setter acts only on a real change. It unsubscribes from the old bubble before
        /// switching, so a replaced bubble no longer calls back, and subscribes to the new one.
        /// Setting null unsubscribes only. Each change also redoes the z-ordering.
        /// </summary>
        IBubble affectedBubble
        {
            get
            {
                return m_affectedBubble;
            }
            set
            {
                if (m_affectedBubble != value)
                {
                    if (m_affectedBubble != null)
                    {
                        m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
                        m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
                    }

                    m_affectedBubble = value;

                    HandleZOrderingOnBoard();

                    if (m_affectedBubble != null)
                    {
                        m_affectedBubble.DropEvent += OnAffectedBubbleDropped;
                        m_affectedBubble.PopEvent += OnAffectedBubblePopped;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the given bubble's colour onto the affected bubble through the property and sets
        /// the animator straight to that colour with swapping off, without the timed routine.
        /// </summary>
        void OnAffectedBubblePopScheduled(IBubble bubble)
        {
            bubbleColorMask = bubble.bubbleColorMask;
            m_artEffectAnimator.SetInteger(AnimatorColorKey, GetAnimatorInt(bubble.bubbleColorMask));
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
        }

        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                // The mirror reports the affected bubble's colour, or colorless when it has none.
                if (affectedBubble != null)
                {
                    return affectedBubble.bubbleColorMask;
                }

                return BubbleColorMask.colorless;
            }
            set
            {
                // Writes go through to the affected bubble and do nothing without one. The sound
                // plays only if the colour really changed, a clip is set and 0.35 s have passed
                // since any mirror last played it.
                if (affectedBubble != null)
                {
                    BubbleColorMask oldColor = affectedBubble.bubbleColorMask;

                    affectedBubble.bubbleColorMask = value;

                    if (affectedBubble.bubbleColorMask != oldColor && 
                        morphSfx != null && 
                        Time.time > m_timeLastFoundEffectPlayed + timeBetweenSoundEffects)
                    {
                        m_timeLastFoundEffectPlayed = Time.time;
                        AudioManager.instance.PlaySoundEffect(morphSfx);
                    }
                }
            }
        }

        /// <summary>
        /// The current colour is captured when the routine starts; later changes are picked up by
        /// Update once m_isAnimating clears.
        /// </summary>
        void UpdateArt()
        {
            if (!m_isAnimating)
            {
                m_isAnimating = true;
                StartCoroutine(UpdateArtRoutine(this.bubbleColorMask));
            }
        }
        
        protected override IEnumerator DropSequenceRoutine()
        {
            // Leaves the swap state so the drop sequence starts from the resting art.
            if (m_artEffectAnimator != null)
            {
                m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
            }

            return base.DropSequenceRoutine();
        }

        protected override IEnumerator PopSequenceRoutine()
        {
            // Same as for dropping: swapping is switched off before the pop sequence runs.
            if (m_artEffectAnimator != null)
            {
                m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
            }

            return base.PopSequenceRoutine();
        }

        IEnumerator UpdateArtRoutine(BubbleColorMask bubbleColorMask)
        {
            int animatorColorInt = GetAnimatorInt(bubbleColorMask);
            m_artEffectAnimator.SetInteger(AnimatorColorKey, animatorColorInt);
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, true);
            
            // The colour is set before and after the wait, and swapping is turned off only after
            // 0.35 s.
            yield return new WaitForSeconds(timeBetweenSoundEffects);

            m_artEffectAnimator.SetInteger(AnimatorColorKey, animatorColorInt);
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);

            m_isAnimating = false;
            UpdateRandomText();
        }

        void UpdateRandomText()
        {
        }

        /// <summary>
        /// Combined or unknown masks fall to the default value. The error is logged only while the
        /// mirror is still on the board, so a popped or dropped mirror stays quiet.
        /// </summary>
        int GetAnimatorInt(BubbleColorMask bubbleColorMask)
        {
            switch (bubbleColorMask)
            {
                case BubbleColorMask.colorless:
                    return AnimatorDefault;

                case BubbleColorMask.blue:
                    return AnimatorBlue;

                case BubbleColorMask.green:
                    return AnimatorGreen;

                case BubbleColorMask.purple:
                    return AnimatorPurple;

                case BubbleColorMask.red:
                    return AnimatorRed;

                case BubbleColorMask.teal:
                    return AnimatorTeal;

                case BubbleColorMask.yellow:
                    return AnimatorYellow;

                default:
                    if (!isPopped && !isDropped)
                    {
                        LogIt.Error(this, "Unknown bubbleColorMask " + bubbleColorMask);
                    }
                    return AnimatorDefault;
            }
        }

        void OnAffectedBubbleDropped(IBubble obj)
        {
            // if we are being dropped early because the affected bubble dropped first, that means the affected bubble can't pop
            // because of supers or obstacles.  We need to clear the one lock we put on it so it can actually drop.
            if (!isPoppable) {
                RemoveLock();
            }
            // Drop clears affectedBubble, and with it these event subscriptions, before base.Drop,
            // so this handler is not entered again.
            Drop();
            obj.PopIgnoreDrop ();

            // set this to null so it's not added to a group and popped correctly by Drop()
            affectedBubble = null;
        }

        void OnAffectedBubblePopped(IBubble bubble)
        {
            // Clearing first removes the subscriptions and leaves Pop below with nothing to
            // forward to, so the popped bubble is not popped again.
            affectedBubble = null;
            
            // if we are being dropped early because the affected bubble popped first, that means the affected bubble can't pop
            // because of supers or obstacles.  We need to clear the one lock we put on it so it can actually pop.
            if(!isPoppable)
                RemoveLock();
            Pop();
        }

        public override void Pop()
        {
            // The affected bubble is saved and then cleared, which unsubscribes, before base.Pop.
            // Its own PopEvent therefore cannot call back into OnAffectedBubblePopped. It is then
            // popped only if it is not already popped, dropped or queued.
            IBubble temp = affectedBubble;
            
            affectedBubble = null;

            base.Pop();
            if (temp != null && !temp.isPopped && !temp.isDropped && !temp.isScheduledToPop)
            {
                temp.Pop();
            }
        }

        public override void Drop()
        {
            // A dropping mirror pops its affected bubble rather than dropping it, with the same
            // guards as Pop.
            IBubble temp = affectedBubble;
            
            affectedBubble = null;

            base.Drop();
            if (temp != null && !temp.isPopped && !temp.isDropped && !temp.isScheduledToPop)
            {
                temp.Pop();
            }
        }

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);

            // Counters are reset so the first recolour after spawning scans the board again.
            turnCount = 0;
            lastUpdated = -1;

            base.OnSpawn();

            // Called after base.OnSpawn so the animator is looked up on the art that SetArt placed
            // under artPlacement.
            GetArtAnimator(artPlacement);

            // ColoredBubble needs to lock out from popping because
            // the hard morph will have morphed what the normal bubble behavior is 
            // on occasion the ColoredBubble does not get a callback... so put in the lock to prevent it
            AddLock();

        }

        void GetArtAnimator(Transform artParent)
        {
            // Takes the first Animator under the art and starts it on the default colour, not
            // swapping.
            m_artEffectAnimator = artParent.GetComponentInChildren<Animator>();
            m_artEffectAnimator.SetInteger(AnimatorColorKey, AnimatorDefault);
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
        }

        public override void OnDespawn()
        {
            // Clearing unsubscribes from the affected bubble's events before the base despawn.
            affectedBubble = null;
            base.OnDespawn();
        }
        
        public void OnTurnStart()
        {
            hasRolledThisTurn = false;
            turnCount++;
            // The layer-0 occupant is read again at every turn start, and the setter moves the
            // subscriptions if it changed.
            affectedBubble = board.GetCell(Position, 0);
        }

        public void OnBubbleLanded(IBubble bubble)
        {
            if (isDropped || isPopped || isScheduledToPop) return;

            if (bubble is ColoredBubble || bubble is TripleDentGumBubble)
            {
                if (Position.IsNeighbor(bubble.Position))
                {
                    RerollColor();
                }
            }
        }

        /// <summary>
        /// Skips the mirror itself and its affected bubble, and skips when either is already going
        /// away. Only an adjacent bubble popped by a Match triggers a recolour.
        /// </summary>
        public void OnBubblePopped(IBubble bubble)
        {

            if (bubble == this || bubble == affectedBubble) return;

            if (affectedBubble != null)
            {
                if (affectedBubble.isScheduledToPop || affectedBubble.isDropped || affectedBubble.isPopped)
                {
                    return;
                }
            }

            if (this.isScheduledToPop || this.isDropped || this.isPopped)
            {
                return;
            }

            if (!Position.IsNeighbor(bubble.Position)) return;
            if (bubble.wasPoppedBy != PopCondition.Match) return;

            RerollColor();
        }

        public void OnBubblePopEnded(IBubble bubble)
        {
        }

        /// <summary>
        /// At most one re-colour per mirror per turn. The board colour scan runs once per turn
        /// value for each mirror.
        /// </summary>
        void RerollColor()
        {
            if (!hasRolledThisTurn)
            {
                if (turnCount != lastUpdated)
                {
                    // The first mirror to recolour in a turn scans the board; later recolours by
                    // that mirror in the same turnCount reuse the cached mask.
                    cachedBubbleColorsOnBoard = board.GetBubbleColorsOnBoard();
                    lastUpdated = turnCount;
                }

                // Assigning through the property recolours the affected bubble and may play the
                // morph sound.
                bubbleColorMask = GetNextColor(cachedBubbleColorsOnBoard);
				UpdateArt();

                var artComponent = affectedBubble.bubbleArt.GetComponent<SortingOrder>();
                if (!artComponent)
                {
                    artComponent = affectedBubble.bubbleArt.AddComponent<SortingOrder>();
                }
                // The order comes from grid position: column 3, row 2 with 10 columns gives 3 + 2
                // × 10 = 23.
                artComponent.sortingOrder = affectedBubble.col + affectedBubble.row * board.colCount;

                var setSortingLayerComponent = affectedBubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!setSortingLayerComponent)
                {
                    setSortingLayerComponent = affectedBubble.bubbleArt.AddComponent<SetSortingLayer>();     
                }
                setSortingLayerComponent.sortingLayer = "Board";

                hasRolledThisTurn = true;

                // The board stays locked until CheckInASecond unlocks it after its wait.
                LockBoard();
                StartCoroutine(CheckInASecond());
            }
        }

        void Update()
        {
            if (isPopped || isDropped)
            {
                return;
            }

            // The MonoBehaviour cast with a bool test uses Unity's object check, so a destroyed
            // bubble also counts as missing and the cell is read again.
            if (affectedBubble == null || !(affectedBubble as MonoBehaviour))
            {
                if (board != null)
                {
                    affectedBubble = board.GetCell(Position, 0);
                    UpdateRandomText();
                }
            }
            

            if (m_isAnimating) 
                return;

            // Compares the colour the animator shows with the current colour and starts the swap
            // animation when they differ.
            int animatorColorInt = m_artEffectAnimator.GetInteger(AnimatorColorKey);
            int bubbleColorInt = GetAnimatorInt(bubbleColorMask);
            if (animatorColorInt != bubbleColorInt)
            {
                UpdateArt();
            }
        }

        /// <summary>
        /// Picks uniformly among the pool's colours other than the current one; Random.Range with
        /// integers excludes the upper bound. For a pool of red and blue with red current, the
        /// result is always blue. If no other colour exists, the current one is kept.
        /// </summary>
        BubbleColorMask GetNextColor(BubbleColorMask colorPool)
        {
            List<BubbleColorMask> availableColors = new List<BubbleColorMask>();
            IEnumerable<BubbleColorMask> colors = colorPool.GetEnumerable();
            foreach (BubbleColorMask col in colors)
            {
                if (col != bubbleColorMask)
                    availableColors.Add(col);
            }

            if (availableColors.Count == 0)
                return bubbleColorMask;

            return availableColors[Random.Range(0, availableColors.Count)];
        }
        /// <summary>
        /// After the wait it unlocks the board and activates whatever bubble is affected at that
        /// moment, which may differ from the one recoloured.
        /// </summary>
        IEnumerator CheckInASecond()
        {
            yield return new WaitForSeconds(.919f);
            UnlockBoard();
            if (affectedBubble != null)
            {
                affectedBubble.Activate();
            }
        }

        /// <summary>
        /// Gives the affected bubble's art an order of col + row × colCount. The mirror's renderers
        /// then take consecutive values, in transform sort order, from (order + 1) ×
        /// SortingOrder.multiplier. For example, order 23 starts the mirror at 24 × multiplier.
        /// </summary>
        public void HandleZOrderingOnBoard()
        {
            if (affectedBubble == null) return;
            var artComponent = affectedBubble.bubbleArt.GetComponent<SortingOrder>();
            if (!artComponent)
            {
                artComponent = affectedBubble.bubbleArt.AddComponent<SortingOrder>();     
            }
            artComponent.sortingOrder = affectedBubble.col + affectedBubble.row * board.colCount;

            var basesorting = (artComponent.sortingOrder + 1) * SortingOrder.multiplier;

			var bubbleTransforms = bubbleArt.transform.GetTransformsInSortOrder();
            foreach (Transform t in bubbleTransforms)
            {
                var r = t.GetComponent<Renderer>();
                if (r != null)
                {
                    r.sortingOrder = basesorting++;
                }
            }
        }

        /// <summary>
        /// On-screen enter and exit are overridden to do nothing.
        /// </summary>
        public override void HandleOnScreenEnter()
        {
        }

        public override void HandleOnScreenExit()
        {
        }
    }
}
