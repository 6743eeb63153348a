/*
 * Implements the lily pad, a layer-1 bubble spanning its own cell and one neighbor, paired with a
 * LillyPadDummyBubble in that neighbor. It ignores normal pops. Instead, at each turn end it swaps
 * the layer-0 bubbles in its two cells and animates both across. If both cells are empty, it pops
 * itself and force-pops the dummy. Its static helpers map an orientation to the neighbor cell and
 * to the reverse direction, and the editor paintable and the dummy reuse them. While on the board
 * it also shrinks the bubbles beneath it every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class LillyPadBubble : BaseBubble, IHandleTurnStart, IHandleTurnEnd, IConnectedBubble, IHandleZOrderOnBoard
    {
        /// <summary>
        /// Key that KeyAndPropertyNameMapping adds to the base mapping.
        /// </summary>
        public const string lillyPadOrientationKey = "LillyPadOrientation";
        
        
        [SerializeField]
        private LillypadBubbleArtPoolable m_artPrefab;
        /// <summary>
        /// The LillypadBubbleArtPoolable on the spawned art: set in SetArt, cleared in OnDespawn,
        /// and used by OnTurnEnd to play the swap.
        /// </summary>
        private LillypadBubbleArtPoolable m_artInstance;

        [SerializeField]
        private AudioClip m_lillySwitchSFX;

        /// <summary>
        /// Shared by all lily pads; Update eases the covered bubbles' art toward this scale.
        /// </summary>
        private static Vector3 s_targetScale = Vector3.one * 0.8f;

        private LillyPadOrientation m_orientation;
        public LillyPadOrientation orientation
        {
            get { return m_orientation; }
            set
            {
                // The art is rotated only on an actual change, so setting the same value twice
                // rotates once; OnSpawn applies the rotation itself for the current value.
                LillyPadOrientation oldOrientation = m_orientation;
                m_orientation = value;
                if (oldOrientation != m_orientation)
                {
                    UpdateArtOrientation();
                }
            }
        }

        public override int layer
        {
            // Always layer 1, leaving layer 0 to the colored bubbles it covers and swaps.
            get { return 1; }
            protected set { base.layer = value; }
        }
        
        [SerializeField]
        private float m_popDelay = 0.7f;
        
        public VectorHex[] GetOccupiedPositions()
        {
            return GetOccupiedPositions(Position, orientation);
        }

        /// <summary>
        /// OnTurnEnd reaches the real pop through base.Pop, which this override does not affect.
        /// </summary>
        public override void SchedulePop(float delay, bool activateUponPop)
        {
            // this bubble can't be popped normally
        }

        public override void Pop()
        {
            // this bubble can't be popped normally
        }

        private void Update()
        {
            if (!isOnBoard)
            {
                return;
            }
            
            VectorHex[] occupiedCells = GetOccupiedPositions();
            foreach (VectorHex cell in occupiedCells)
            {
                // Only layer 0 is read, so the pad and dummy on layer 1 keep their own scale.
                IBubble coloredBubble = board.GetCell(cell, 0);
                if (coloredBubble != null)
                {
                    // Frame-rate based easing: at 60 fps, each frame closes about a sixth (10/60)
                    // of the remaining gap to 0.8.
                    coloredBubble.bubbleArt.transform.localScale = Vector3.Lerp(coloredBubble.bubbleArt.transform.localScale,
                        s_targetScale, Time.deltaTime * 10f);
                }
            }
        }
        
        protected override IEnumerator DropSequenceRoutine()
        {
            // A dropped pad plays the same pop animation, then reports the drop as finished.
            yield return StartCoroutine(PopAnimationSequence());
            DispatchDropEndEvent();
        }

        public static VectorHex[] GetOccupiedPositions(VectorHex position, LillyPadOrientation orientation)
        {
            // Index 0 is always the anchor and index 1 the neighbor in the orientation's
            // direction; any value not matched above falls through to UpRight.
            VectorHex[] positions = new VectorHex[2];
            positions[0] = position;
            if (orientation == LillyPadOrientation.right)
            {
                positions[1] = position + VectorHex.Right;
            }
            else if (orientation == LillyPadOrientation.downRight)
            {
                positions[1] = position + VectorHex.DownRight;
            }
            else if (orientation == LillyPadOrientation.downLeft)
            {
                positions[1] = position + VectorHex.DownLeft;
            }
            else if (orientation == LillyPadOrientation.left)
            {
                positions[1] = position + VectorHex.Left;
            }
            else if (orientation == LillyPadOrientation.upLeft)
            {
                positions[1] = position + VectorHex.UpLeft;
            }
            else
            {
                positions[1] = position + VectorHex.UpRight;
            }

            return positions;
        }

        /// <summary>
        /// Gives the same cell as index 1 of GetOccupiedPositions.
        /// </summary>
        public static VectorHex GetConnectedPosition(VectorHex position, LillyPadOrientation orientation)
        {
            if (orientation == LillyPadOrientation.right)
            {
                return position + VectorHex.Right;
            }
            else if (orientation == LillyPadOrientation.downRight)
            {
                return position + VectorHex.DownRight;
            }
            else if (orientation == LillyPadOrientation.downLeft)
            {
                return position + VectorHex.DownLeft;
            }
            else if (orientation == LillyPadOrientation.left)
            {
                return position + VectorHex.Left;
            }
            else if (orientation == LillyPadOrientation.upLeft)
            {
                return position + VectorHex.UpLeft;
            }
            else
            {
                return position + VectorHex.UpRight;
            }
        }

        /// <summary>
        /// Each direction maps to its opposite, so reversing twice returns the original: downRight
        /// → upLeft → downRight.
        /// </summary>
        public static LillyPadOrientation GetReversedOrientation(LillyPadOrientation orientation)
        {
            if (orientation == LillyPadOrientation.right)
            {
                return LillyPadOrientation.left;
            }
            else if (orientation == LillyPadOrientation.downRight)
            {
                return LillyPadOrientation.upLeft;
            }
            else if (orientation == LillyPadOrientation.downLeft)
            {
                return LillyPadOrientation.upRight;
            }
            else if (orientation == LillyPadOrientation.left)
            {
                return LillyPadOrientation.right;
            }
            else if (orientation == LillyPadOrientation.upLeft)
            {
                return LillyPadOrientation.downRight;
            }
            else
            {
                return LillyPadOrientation.downLeft;
            }
        }

        public void OnTurnStart()
        {
            collider2d.enabled = false;
        }

        public void OnTurnEnd()
        {
            // onTopBubble is the layer-0 bubble in the anchor cell and underBubble the one in the
            // neighbor; below, they trade cells.
            IBubble onTopBubble = board.GetCell(Position, 0);
            IBubble underBubble = board.GetCell(GetConnectedPosition(Position, orientation), 0);
            // With nothing left to carry, the pad pops, and the dummy is force-popped because its
            // own Pop does nothing.
            if (onTopBubble == null && underBubble == null)
            {
                base.Pop();
                
                // call force pop on dummy bubble
                IEnumerable<IBubble> poppedBubbles = GetConnectedBubbles();
                foreach (IBubble poppedBubble in poppedBubbles)
                {
                    (poppedBubble as LillyPadDummyBubble).ForcePop();
                }
                
                return;
            }

            if (onTopBubble != null)
            {
                // Both cells are cleared before either bubble is written, so each SetCell below
                // writes into a cell already emptied, even when both bubbles exist.
                board.RemoveCell(onTopBubble.Position, 0);
            }
            
            if (underBubble != null)
            {
                board.RemoveCell(underBubble.Position, 0);
            }

            if (onTopBubble != null)
            {
                // The start point is the cell this bubble just left.
                Vector3 fromPosition = board.GetLocalPosition(Position);
                VectorHex movingBubblePosition = GetConnectedPosition(Position, orientation);
                board.SetCell(movingBubblePosition, onTopBubble, 0);
                // Read after SetCell, so it is wherever SetCell put the object; Move then carries
                // it there from the old cell.
                Vector3 toPosition = onTopBubble.gameObject.transform.localPosition;
                
                StartCoroutine(Move(onTopBubble.gameObject, fromPosition, toPosition));
            }

            if (underBubble != null)
            {
                Vector3 fromPosition = board.GetLocalPosition(GetConnectedPosition(Position, orientation));
                VectorHex movingBubblePosition = Position;
                board.SetCell(movingBubblePosition, underBubble, 0);
                Vector3 toPosition = underBubble.gameObject.transform.localPosition;
                
                StartCoroutine(Move(underBubble.gameObject, fromPosition, toPosition));
            }
            
            // The swap animation and sound play on every turn end that swaps, even when only one
            // cell had a bubble.
            m_artInstance.PlaySwap();

            AudioManager.instance.PlaySFXOnceWithinOneSecond(m_lillySwitchSFX);
        }

        /// <summary>
        /// Linear slide over a fixed 0.67 s, updated once per frame from the frame after it starts,
        /// then set exactly to the target.
        /// </summary>
        private IEnumerator Move(GameObject go, Vector3 fromPosition, Vector3 toPosition)
        {
            float elapsedTime = 0f;
            // wait for anim to complete
            float duration = 0.67f;
            while (elapsedTime < duration)
            {
                yield return null;
                elapsedTime += Time.deltaTime;
                go.transform.localPosition = Vector3.Lerp(fromPosition, toPosition, elapsedTime / duration);
            }

            go.transform.localPosition = toPosition;
        }

        public IEnumerable<IBubble> GetConnectedBubbles()
        {
            VectorHex connection = GetConnectedPosition(Position, orientation);
            
            // Searches every layer of the neighbor cell and yields only the dummies.
            List<IBubble> bubbles = board.GetCells(connection);
            foreach (IBubble bubble in bubbles)
            {
                if (bubble is LillyPadDummyBubble)
                {
                    yield return bubble;
                }
            }
        }

        public void HandleZOrderingOnBoard()
        {
        }
        
        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            // Builds x => x.orientation as an expression tree, so the mapped name comes from the
            // property itself; Dictionary.Add throws if the base mapping already holds the key.
            var parameter = Expression.Parameter(typeof(LillyPadBubble), "x");
            Dictionary<string, string> mapping = base.KeyAndPropertyNameMapping();
            mapping.Add(lillyPadOrientationKey,
                PropertyHelper<LillyPadBubble>
                    .GetProperty(Expression.Lambda<System.Func<LillyPadBubble, LillyPadOrientation>>(
                        Expression.Property(parameter, typeof(LillyPadBubble).GetMethod("get_orientation")), parameter))
                    .Name);
            return mapping;
        }
        public override void OnSpawn()
        {
            // The art is spawned first, then rotated to the current orientation, before
            // base.OnSpawn runs.
            this.SetArt(m_artPrefab.gameObject, artPlacement);
            UpdateArtOrientation();
            base.OnSpawn();
        }

        public override void OnDespawn()
        {
            base.OnDespawn();
            m_artInstance = null;
        }
        
        /// <summary>
        /// The base spawns the art; this override then caches its LillypadBubbleArtPoolable.
        /// </summary>
        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            base.SetArt(artPrefab, artPlacement);

            if (bubbleArt != null)
            {
                m_artInstance = bubbleArt.GetComponent<LillypadBubbleArtPoolable>();
            }
        }

        private void UpdateArtOrientation()
        {
            // Rotates in -60 degree steps around z, one per hex direction: right 0, downRight -60,
            // downLeft -120, left -180, upLeft -240, upRight -300.
            if (m_orientation == LillyPadOrientation.right)
            {
                artPlacement.localRotation = Quaternion.Euler(0, 0, 0);
            }
            else if (m_orientation == LillyPadOrientation.downRight)
            {
                artPlacement.localRotation = Quaternion.Euler(0, 0, -60);
            }
            else if (m_orientation == LillyPadOrientation.downLeft)
            {
                artPlacement.localRotation = Quaternion.Euler(0, 0, -120);
            }
            else if (m_orientation == LillyPadOrientation.left)
            {
                artPlacement.localRotation = Quaternion.Euler(0, 0, -180);
            }
            else if (m_orientation == LillyPadOrientation.upLeft)
            {
                artPlacement.localRotation = Quaternion.Euler(0, 0, -240);
            }
            else
            {
                artPlacement.localRotation = Quaternion.Euler(0, 0, -300);
            }
        }

        protected override IEnumerator PopAnimationSequence()
        {
            // Off screen, the pop ends at once, with no delay, sound or effect.
            if (!IsOnScreen(this))
            {
                yield break;
            }
            yield return new WaitForSeconds(m_popDelay);
            PlayPopSfx();
            GameObject popEffectGameObject = PoolManager.GetInstance(popEffectPrefab);
            ParticleSystem childParticleSystem = null;
            if (popEffectGameObject != null)
            {
                // The effect is first zeroed under this bubble so it appears at its spot, then
                // moved under the board's container if the bubble still has a grid cell and isn't
                // dropped.
                popEffectGameObject.transform.SetParent(this.gameObject.transform);
                popEffectGameObject.transform.localPosition = Vector3.zero;
                popEffectGameObject.transform.localScale = Vector3.one;
                // Matches the art's z rotation, so the effect lines up with the pad's direction.
                popEffectGameObject.transform.localRotation = Quaternion.Euler(0, 0, artPlacement.localRotation.eulerAngles.z);
                if (row != -1 && col != -1 && !isDropped)
                {
                    popEffectGameObject.transform.parent = board.bubbleContainer;
                }

                childParticleSystem = popEffectGameObject.GetComponentInChildren<ParticleSystem>();
                if (childParticleSystem != null)
                {
                    childParticleSystem.Play(true);
                }
            }

            if (collider2d != null)
            {
                collider2d.enabled = false;
            }

            if (bubbleArt != null)
            {
                bubbleArt.SetActive(false);
            }

            // Waits for the particles to finish before returning the effect to the pool; if this
            // object goes inactive meanwhile, the routine ends without returning it.
            while (childParticleSystem != null && childParticleSystem.isPlaying)
            {
                yield return null;
                if (this.gameObject.activeInHierarchy == false)
                {
                    yield break;
                }
            }

            PoolManager.PoolObject(popEffectGameObject);
        }
        
    }
}
