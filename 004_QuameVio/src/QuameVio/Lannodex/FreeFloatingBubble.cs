using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Floating piece that, at the end of each turn, rises one row into a free cell if every
    /// neighbor shares its bubble type, repeating while it can.
    /// </summary>
    public class FreeFloatingBubble : ColoredBubble, IHandleTurnEnd, IHandleTurnStart
    {
        private const string animatorMoveKey = "Moving";

        [SerializeField]
        private GameObject m_artPrefab;

        [SerializeField]
        private ColorGameObjectPair[] popEffectPrefabPairs;
        private Dictionary<BubbleColorMask, GameObject> m_popEffectPrefabs;

        [SerializeField]
        private AudioClip m_hoverAudioClip;

        public override bool isLayer
        {
            get{return true;}
        }

        [FormerlySerializedAs("liftSpeed")]
        [SerializeField]
        private float m_liftSpeed = 1f;

        [FormerlySerializedAs("floatCurve")]
        [SerializeField]
        private AnimationCurve m_floatCurve;

        private readonly VectorHex[] m_neighborIndices = new VectorHex[6];
        /// <summary>
        /// Size four leaves room above the three bubbles a cell can hold; GetCellsNonAlloc fills it
        /// and returns the count.
        /// </summary>
        private IBubble[] m_bubleCache = new IBubble[4];        // Max possible bubbles in a given cell is three, but default could be good to go later (if new layers are ever used)

        private Animator m_artAnimator;
        /// <summary>
        /// Reset at turn start and toggled on each lift, so consecutive lifts within one turn
        /// alternate which diagonal is tried first.
        /// </summary>
        private bool m_LiftFlipped = false;     // Custom bool used for lifting rules, toggle to reverse north/ne/500s rule.
        private int[] m_LiftRange = new int[2];

        #region Unity

        private Dictionary<BubbleColorMask, GameObject> popEffectPrefabs
        {
            get
            {
                if (m_popEffectPrefabs == null)
                {
                    m_popEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
                    foreach (var pair in popEffectPrefabPairs)
                    {
                        m_popEffectPrefabs.Add(pair.color, pair.gameObject);
                    }
                }

                return m_popEffectPrefabs;
            }
        }


        private string m_boardLockKeyBackingField;
        private string BoardLockKey
        {
            get
            {
                if(string.IsNullOrEmpty(m_boardLockKeyBackingField))
                {
                    // Includes the instance id so that each floating piece adds and removes its
                    // own entry in the board's turn-lock set.
                    m_boardLockKeyBackingField = GetType() + "-" + gameObject.GetInstanceID();
                }
                return m_boardLockKeyBackingField;
            }
        }

        #endregion

        #region Bubble implementation

        public override void OnSpawn()
        {
            SetArt (m_artPrefab,artPlacement);

            base.OnSpawn ();
        }

        public override void Drop ()
        {
            // Releases this piece's turn lock before dropping, so a drop mid-lift doesn't hold the
            // turn forever.
            SmurfBasedUnlock();

            base.Drop ();   
        }

        #endregion

        #region IHandleTurn implementation
        public void OnTurnStart()
        {
            m_LiftFlipped = false;
        }

        public void OnTurnEnd()
        {
            // WARNING:
            // I dislike this rule. I consider it to be similar to "Nuke" in the past.
            // Current design principle: all rules should be independent from their context, and execute an orthogonal piece of code.
            // The ideal solution: Nuke and Smurfs should communicate INDEPENDENTLY via a 3rd party mediator (such as an event system that they hook to, or a state machine) so that each isn't coupled to another system.
            if (!gameObject.activeInHierarchy) {return;}
            
            if(m_artAnimator == null) 
            {
                m_artAnimator = artPlacement.GetComponentInChildren<Animator>();
            }
            
            CheckFreedom();
        }

        private void SmurfBasedLock()
        {
            // NOTE: This is bad. See comments at OnTurnEnd().
            var smurfBoard = board as SmurfBoard;
            if(smurfBoard != null)
            {
                // The lock stays held until SmurfBasedUnlock, keeping the turn from advancing
                // while the piece is lifting.
                smurfBoard.TurnLocks.Add(BoardLockKey);
            }
            
            if(m_artAnimator)
            {
                m_artAnimator.SetBool(animatorMoveKey, true);
            }
        }

        private void SmurfBasedUnlock()
        {
            // NOTE: This is bad. See comments at OnTurnEnd().
            var smurfBoard = board as SmurfBoard;
            if(smurfBoard != null)
            {
                smurfBoard.TurnLocks.Remove(BoardLockKey);
            }
            
            if(m_artAnimator)
            {
                m_artAnimator.SetBool(animatorMoveKey, false);
            }
            
            
            // This fixes the bug where two smurfs lift each other, and fail to update the grid position values (setting null at old position) 
            // so the first one to drop, sets the cell position to empty, if the second one tries to do the same, it will give an error.
            if(board.GetCell(Position) != this)
            {
                LogIt.Error(this, "Attempt to move into a cell failed, destroying self. This is likely because there is another FreeFloatingBubble in this cell.");
                Destroy(gameObject);
            }
        }

        private void CheckFreedom()
        {
            var hasEmptyNeighborCell = false;
            Position.GetNeighborsNonAlloc (m_neighborIndices);

            // Check all neighbour cells for a hole.
            foreach(var neighborIdx in m_neighborIndices)
            {
                // Any bubble of another type in a neighboring cell counts as a hole; an empty
                // neighbor adds nothing, so a piece ringed by its own type or by nothing may still
                // lift.
                var bubblesCount = board.GetCellsNonAlloc (ref m_bubleCache,neighborIdx);   // Supports layering
                for(var i = 0; i < bubblesCount; ++i)
                {
                    var bubble = m_bubleCache[i];
                    if (bubble.bubbleType != bubbleType)
                    {
                        hasEmptyNeighborCell = true;
                        break;
                    }
                }
            }

            // Starting a lift takes the turn lock first; LiftSequence releases it once no target
            // cell is left.
            if (!hasEmptyNeighborCell && !isDropped && !isPopped)
            {
                SmurfBasedLock();
                StartCoroutine(LiftSequence());
            }
        }

        private void EvaluateLiftRange()
        {
            // This is the MOST WEIRD bubble grid offsetting/detection rule that you'll ever see.
            var odd = Position.row%2 == 0;                  // stagger up (south-east) : if row is even // 0200 = right
            var offCenter = Position.col < 5;               // col:5 is an exact middle from 0/0

            if(odd)
            {
                // Row even
                if(offCenter)
                {
                    if(m_LiftFlipped){
                        m_LiftRange[0] = -1; m_LiftRange[1] =  0;       // SW (SE -1) + NE (!)
                    }else{
                        m_LiftRange[0] =  0; m_LiftRange[1] = -1;       // NE
                    }
                }else{
                    if(m_LiftFlipped){
                        m_LiftRange[0] =  0; m_LiftRange[1] = -1;       // NE
                    }else {
                        m_LiftRange[0] = -1; m_LiftRange[1] =  0;       // SW (SE -1) + NE (!)
                    }
                }
            }else
            {
                // Row odd
                if(offCenter)
                {
                    if (m_LiftFlipped)  {
                        m_LiftRange[0] =  0;    m_LiftRange[1] = 1;     // SE
                    }else               {
                        m_LiftRange[0] =  1;    m_LiftRange[1] = 0;     // NW (NE +1) + SE (!!)
                    }
                }else{
                    if (m_LiftFlipped)  {
                        m_LiftRange[0] =  1;    m_LiftRange[1] = 0;     // NW (NE +1) + SE
                    }else               {
                        m_LiftRange[0] =  0;    m_LiftRange[1] = 1;     // SE
                    }
                }
            }

            // Toggled after every evaluation so the next lift tries the other diagonal first.
            m_LiftFlipped = !m_LiftFlipped;
        }

        private IEnumerator LiftSequence()
        {
            if(isDropped || isPopped) { yield break; }

            VectorHex originalPosition = new VectorHex(Position);
            VectorHex targetPosition = new VectorHex(originalPosition);

            // In the case of this smurf ability, all we want to know is the position it must go,
            // the one set in EvaluateLiftRange(). With this information we can calculate the winning pos.
            EvaluateLiftRange();
            // Tries both offsets in order on the row above (row - 1); the first valid empty cell
            // wins.
            for(var i = 0; i < m_LiftRange.Length; ++i )
            {
                var liftShift = m_LiftRange[i];
                var candidate = new VectorHex(Position.col + liftShift, Position.row - 1, VectorHex.CoordinateSystem.ColumnRow);

                if (!board.IsValidGridPosition(candidate)) { continue; }
                if (HasCollided(candidate)) { continue; }

                targetPosition = candidate;
                break;
            }

            // No candidate was free, so the lift chain ends here and the lock is released.
            if (targetPosition.col == Position.col && targetPosition.row == Position.row)
            {
                SmurfBasedUnlock();
                yield break;
            }

            // The board is updated before the tween so that other pieces see the cell as taken
            // while the move plays.
            board.RemoveCell (originalPosition);
            board.SetCell (targetPosition, this);
            // Snaps back to the old cell's place so the tween starts there rather than at wherever
            // the board placement put it.
            transform.localPosition = board.GetLocalPosition (originalPosition);

            Vector3 targetLocalPosition = board.GetLocalPosition (targetPosition);
            targetLocalPosition.z = transform.position.z;
            transform.DOLocalMove(targetLocalPosition, m_liftSpeed).SetEase(m_floatCurve);
            AudioManager.instance.PlaySoundEffect(m_hoverAudioClip);

            // Waits the tween's length before trying the next row, so lifts chain one row per
            // m_liftSpeed seconds.
            yield return new WaitForSeconds(m_liftSpeed);

            if (!isDropped && !isPopped)
            {
                StartCoroutine(LiftSequence());
            }
        }

        private bool HasCollided(VectorHex targetPos)
        {
            var count = board.GetCellsNonAlloc(ref m_bubleCache, targetPos); // supports layering
            // Any bubble on any layer blocks the cell.
            return count > 0;
        }

        #endregion

        #region Bubble implementation

        protected override IEnumerator PopAnimationSequence()
        {
            // Off-screen pieces skip sound and effect altogether.
            if(!IsOnScreen(this)) {yield break;}
            
            PlayPopSfx ();
            yield return StartCoroutine (PlayVFXBasedOnBubble (bubbleColorMask));
        }

        private IEnumerator PlayVFXBasedOnBubble(BubbleColorMask colorMask){
            GameObject popEffect = null;
            if (popEffectPrefabs.ContainsKey (colorMask)) {
                popEffect = PoolManager.GetInstance (popEffectPrefabs[colorMask]);
            }
            if (popEffect == null) {
                // No Bubble VFX was found for this bubble.
                yield break;
            }

            popEffect.transform.SetParent (gameObject.transform);
            popEffect.transform.localPosition = Vector3.zero;
            popEffect.transform.localScale = Vector3.one;
            popEffect.transform.localRotation = Quaternion.identity;

            var childParticleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
            if (childParticleSystem != null) {
                childParticleSystem.Play (true);
            }
            if (collider2d != null) {
                collider2d.enabled = false;
            }
            if (bubbleArt != null) {
                bubbleArt.SetActive (false);
            }

            var effectPoolable =  popEffect.GetComponent<IPopEffectPoolable>();
            if (effectPoolable != null)
            {
                // Drop takes priority over pop when deciding how the super meter is credited.
                var action = isDropped ? SuperManager.PopOrDrop.Drop : (isPopped ? SuperManager.PopOrDrop.Pop: SuperManager.PopOrDrop.OtherMove);

                var canFillSuperMeter = superManager.CanFillSuperMeter(this, action);
                if (canFillSuperMeter && superMeterHud != null)
                {
                    effectPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
                }
                else
                {
                    effectPoolable.InitTarget(null);
                }
            }
            // A missing particle system releases the effect to the pool at once.
            while(childParticleSystem != null && childParticleSystem.isPlaying) {yield return null;}

            PoolManager.PoolObject (popEffect);
        }
        #endregion
    }
}
