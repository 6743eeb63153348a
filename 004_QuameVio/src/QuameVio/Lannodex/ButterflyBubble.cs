/*
 * A butterfly bubble that covers another bubble and moves it around the board. After spawning it
 * sits in the overlay layer; on its first turn start it takes the covered bubble's layer-0 cell
 * and holds that bubble, locked, as affectedBubble. A match pop next to it marks it to fly. Once
 * all pops are done, it adds a turn lock and moves to a random plain bubble within three cells,
 * putting the covered bubble back in the old cell. The lock is released after the one-second move,
 * or at once if it pops instead. Pop handlers ignore everything until OnTurnStart has run the
 * initialization.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class ButterflyBubble : ColoredBubble, IHandleBubblePop, IHandleTurnStart, IHandleBubbleActionAfterPoppingAll
    {
        [SerializeField] private GameObject artPrefab;

        private const int editorLayer = 1;
        private const int bubbleLayer = 0;
        private const int overlayLayer = 1;
        private const int plainBubbleType = 1;
        private const int blockedBubbleType = 92;
        private const int maxFlightDistance = 3;
        /// <summary>
        /// Starts at the overlay layer and becomes the bubble layer once InitBubbleAfterSpawn has
        /// moved the butterfly into layer 0.
        /// </summary>
        private int m_tempLayer = overlayLayer;

        private IBubble m_affectedBubble;

        private bool m_shouldFly;
        private bool m_shouldPopAffectedBubble;
        private bool m_bubbleInited;
        private Animator m_butterflyArtAnimator;
        private string m_turnLockKeyBackingField;
        /// <summary>
        /// Built once per instance from the type name plus a new GUID, so every Add and Remove on
        /// the turn locks uses the same key and never clashes with another butterfly.
        /// </summary>
        private string BoardLockKey
        {
            get
            {
                if (string.IsNullOrEmpty(m_turnLockKeyBackingField))
                {
                    m_turnLockKeyBackingField = this.GetType() + "-" + Guid.NewGuid();
                }
                return m_turnLockKeyBackingField;
            }
        }
        // override properties

        public override int layer
        {
            // In the level editor scene this is always 1, so painting keeps the colored bubble in
            // layer 0.
            get
            {
                if (IsLevelEditorScene())
                {
                    return editorLayer;
                }
                return m_tempLayer;
            }
        }

        private IBubble affectedBubble
        {
            get { return m_affectedBubble; }
            // RemoveLock is called on the previous bubble only if it reports not poppable; AddLock
            // is called on every non-null new value.
            set
            {
                if (m_affectedBubble != null && !m_affectedBubble.isPoppable)
                {
                    m_affectedBubble.RemoveLock();
                }
                m_affectedBubble = value;
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.AddLock();
                }
            }
        }
        // override methods
        public override void OnSpawn()
        {
           // Pooled instances are reused, so the flags and layer are reset here. The field is
           // assigned directly to skip the setter's lock calls.
           SetArt(artPrefab, artPlacement);
            m_shouldFly = false;
            m_bubbleInited = false;
            m_tempLayer = overlayLayer;
            m_affectedBubble = null;
            base.OnSpawn();
        }

        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            base.SetArt(artPrefab, artPlacement);
            if (IsLevelEditorScene())
            {
                // Editor art is drawn at half size.
                this.bubbleArt.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }
        public override void Pop()
        {
            // The covered bubble is pooled along with the butterfly, because it is held here
            // rather than on the board.
            base.Pop();
            if (affectedBubble != null)
            {
                PoolManager.PoolObject(affectedBubble.gameObject);
            }
        }

        protected override IEnumerator DropSequenceRoutine()
        {
            // A drop plays the pop animation before the drop-end event is sent.
            yield return StartCoroutine(PopAnimationSequence());
            DispatchDropEndEvent();
        }

        public override void Drop()
        {
            base.Drop();
            if (affectedBubble != null)
            {
                PoolManager.PoolObject(affectedBubble.gameObject);
            }
        }

        public void OnBubblePopped(IBubble bubble)
        {
            if (bubble == null)
            {
                LogIt.Error(this, "OnBubblePopped(null) was called.");
                return;
            }

            if (!m_bubbleInited)
            {
                LogIt.Warn("Bubble is not initialized yet");
                return;
            }

            // When the butterfly itself is going away, flying is cancelled and the covered bubble
            // is flagged to pop with it.
            if (isPopped || isScheduledToPop)
            {
                m_shouldPopAffectedBubble = true;
                m_shouldFly = false;
                return;
            }

            // Only pops caused by a match count; a bubble removed any other way never makes the
            // butterfly fly.
            if (bubble.wasPoppedBy != PopCondition.Match)
            {
                return;
            }

            if (this.Position.IsNeighbor(bubble.Position) && !m_shouldFly)
            {
                m_shouldFly = true;
            }
        }

        public void OnBubblePopEnded(IBubble bubble)
        {
        }

        public void OnTurnStart()
        {
            // The fly flag lasts one turn, so it is cleared here before this turn's pops can set
            // it again.
            m_shouldFly = false;
            if (!m_bubbleInited)
            {
                this.InitBubbleAfterSpawn();
            }
            if (m_butterflyArtAnimator == null)
            {
                // The animator is looked up once and cached; without it the flight just skips the
                // Fly trigger.
                m_butterflyArtAnimator = bubbleArt.GetComponentInChildren<Animator>();
                if (m_butterflyArtAnimator == null)
                {
                    LogIt.Error("ButterflyBubble", "The bubble expected an animator to be in the bubble art for butterfly");
                }
            }
        }

        private void InitBubbleAfterSpawn()
        {
            if (affectedBubble == null)
            {
                // Reads the layer-0 bubble before the butterfly overwrites that cell in the
                // following steps.
                affectedBubble = this.board.GetCell(this.Position, bubbleLayer);
            }
            this.board.RemoveCell(this.Position, overlayLayer);
            this.board.SetCell(this.Position, this, bubbleLayer);
            // From here the layer property matches the cell the butterfly occupies.
            m_tempLayer = bubbleLayer;
            // The covered bubble is no longer in a board cell, so it is reparented under the
            // bubble container to stay in the scene.
            affectedBubble.gameObject.transform.SetParent(board.bubbleContainer);
            m_bubbleInited = true;
        }
        private void FlyToDifferentPos()
        {
            m_shouldPopAffectedBubble = true;

            IBubble[] candidates = this.board != null ? this.board.cells : null;
            if (candidates != null)
            {
                // After Randomize, the loop takes the first valid cell, so the chosen target
                // depends on the array order this call leaves.
                candidates.Randomize();
                for (int i = 0; i < candidates.Length; i++)
                {
                    bool isValid = IsValidFlightTarget(candidates[i]);
                    if (isValid == true)
                    {
                        // The coroutine releases the turn lock when the move finishes.
                        StartCoroutine(ChangePositionsOnBoard(candidates[i]));
                        return;
                    }
                }
            }

            // With no valid target, the lock is freed here and the butterfly pops. The flag is
            // cleared first so the covered bubble is not marked to pop as well.
            LogIt.Mukul("Pop because no position found on tries");
            SmurfBoard sBoard = this.board as SmurfBoard;
            if (sBoard != null)
            {
                sBoard.TurnLocks.Remove(BoardLockKey);
            }
            m_shouldPopAffectedBubble = false;
            this.Pop();
        }

        private bool IsValidFlightTarget(IBubble landingTarget)
        {
            // For example, a plain bubble four cells away fails the distance test, since the limit
            // is three.
            bool isValid = landingTarget != null
                        && landingTarget.layer == bubbleLayer
                        && landingTarget.bubbleType == plainBubbleType
                        && landingTarget.bubbleType != blockedBubbleType
                        && VectorHex.Distance(this.Position, landingTarget.Position) <= maxFlightDistance
                        && !landingTarget.isPopped
                        && !landingTarget.isDropped;

            if (isValid == true)
            {
                List<IBubble> allCellsInPos = board.GetCells(landingTarget.Position);
                // Every bubble stacked at the target position must be plain, so a cell that
                // carries an overlay of any other type is rejected.
                foreach(IBubble bubble in allCellsInPos)
                {
                    if(bubble.bubbleType != plainBubbleType)
                    {
                        isValid = false;
                    }
                }
            }
            return isValid;
        }

        private IEnumerator ChangePositionsOnBoard(IBubble targetBubble)
        {
            if (targetBubble == null)
            {
                LogIt.Error(this, "Null targetBubble");
                yield break;
            }

            // Saved before the board move so the butterfly can be snapped back and tweened from
            // its old spot.
            Vector3 originalLocalPos = this.gameObject.transform.localPosition;

            VectorHex targetPosition = targetBubble.Position;
            if (this.Position == targetPosition)
            {
                LogIt.Error(this, "Should not change position to the same position we are already on.");
            }

            // The old cell is freed and the covered bubble is unlocked and put back there, before
            // the target becomes the new covered bubble.
            board.RemoveCell(this.Position, bubbleLayer);
            if (affectedBubble != null)
            {
                affectedBubble.RemoveLock();
                board.SetCell(this.Position, affectedBubble, bubbleLayer);
            }

            // Assigning through the setter locks the target bubble.
            affectedBubble = board.GetCell(targetPosition, bubbleLayer);
            if (affectedBubble == null || affectedBubble != targetBubble)
            {
                LogIt.Error(this, "I converted some code wrong? Board should have a way to remove a bubble directly maybe.");
            }

            board.RemoveCell(targetPosition, bubbleLayer);
            if (affectedBubble != null)
            {
                affectedBubble.gameObject.transform.SetParent(board.bubbleContainer);
            }
            board.SetCell(targetPosition, this, bubbleLayer);

            if (m_butterflyArtAnimator)
            {
                m_butterflyArtAnimator.SetTrigger("Fly");
            }

            // The position after SetCell is used as the tween destination; the transform is then
            // reset and moved there over 1 second.
            Vector3 targetLocalPos = this.gameObject.transform.localPosition;
            this.gameObject.transform.localPosition = originalLocalPos;
            this.gameObject.transform.DOLocalMove(targetLocalPos, 1, false);

            if ((affectedBubble != null && affectedBubble.Position != targetPosition)
                || targetBubble.Position != targetPosition)
            {
                LogIt.Error(this, "Unexpected position change.");
            }

            // The wait matches the 1-second tween, so the turn lock holds until the flight ends.
            yield return new WaitForSeconds(1);
            SmurfBoard sBoard = this.board as SmurfBoard;
            if (sBoard != null)
            {
                sBoard.TurnLocks.Remove(BoardLockKey);
            }
        }

        public void OnBubbleActionAfterPoppingAll()
        {
            SmurfBoard sBoard = this.board as SmurfBoard;
            if (sBoard != null)
            {
                // The lock is added before deciding, so the turn waits whether or not the
                // butterfly flies.
                sBoard.TurnLocks.Add(BoardLockKey);
            }
            if (m_shouldFly)
            {
                this.FlyToDifferentPos();
            }
            else if (sBoard != null)
            {
                // Nothing to do this turn, so the lock is released right away.
                sBoard.TurnLocks.Remove(BoardLockKey);
            }
        }

        private bool IsLevelEditorScene()
        {
            // Compares the active scene's name with the level editor scene's name.
            if (SceneManager.GetActiveScene().name == "SmurfsLevelEditor")
            {
                return true;
            }
            return false;
        }
    }
}
