/*
 * Implements a board bubble that blasts along one of three pairs of hex directions and turns
 * between those poses at each turn end. The blast index picks the direction vectors, the art angle
 * and the VFX anchor, so UpdateTheArt has to run after any index or direction change. A touch from
 * a thrown bubble sets a flag before activation, and the after-activation handler checks that flag
 * before calling Activate, which schedules pops over three steps of cells and then the bubble
 * itself. Index and direction are saved and loaded under the two string keys.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class ThreeWayBlastBubble : BaseBubble, IHandleTurnEnd, IHandleBubbleTouchBeforeActivation, IHandleBubbleTouchAfterActivation
    {
        public const string BlastIndexKey = "BlastIndex";
        public const string RotationIndexKey = "RotationIndex";

        [SerializeField] private GameObject m_artPrefab;

        /// <summary>
        /// Delay before the first step of cells pops, and the extra delay added for each further
        /// step; with both at 0.25, the steps pop at 0.25, 0.5 and 0.75 seconds.
        /// </summary>
        [SerializeField] private float m_startDelay =  0.25f;
        [SerializeField] private float m_intervalDelay = 0.25f;

        [SerializeField] private GameObject m_blastVFX;
        [SerializeField] private AudioClip m_blastSFX;
        [SerializeField] private AudioClip m_obstacleRoateSFX;

        private ThreeWayBlastEditorScript m_artworkScript;

        /// <summary>
        /// Kept at 1 or -1 by the RotationDirection setter and added to the blast index at each
        /// turn end.
        /// </summary>
        private int m_rotationDirection = 1;
        private bool m_isTouchedByThrownBubble = false;

        private int m_blastIndex = 0;

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            UpdateTheArt();

            base.OnSpawn();
            // Cleared after base.OnSpawn, so each spawn starts untouched and needs a new touch
            // before it can activate.
            m_isTouchedByThrownBubble = false;
        }

        #region Life cycle

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            m_isTouchedByThrownBubble = true;
        }

        public void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            // Activates only when the touch was recorded beforehand and the bubble is still on the
            // board, unpopped and poppable, so late touches on dropped or popped bubbles do
            // nothing.
            if (m_isTouchedByThrownBubble
                && !isDropped
                && !isPopped
                && isPoppable)
                Activate();
        }

        #endregion
        #region Save Load

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);

            //BlastIndex
            object blastIndexAsObj = null;
            // A key missing from the save data leaves the current value as it is; Convert.ToInt32
            // also accepts other boxed numeric types, and the setter then clamps the direction.
            if (saveData.TryGetValue(BlastIndexKey, out blastIndexAsObj))
            {
                BlastIndex = System.Convert.ToInt32(blastIndexAsObj);
                UpdateTheArt();
            }

            //RotationDirection
            object rotationIndexAsObj = null;
            if (saveData.TryGetValue(RotationIndexKey, out rotationIndexAsObj))
            {
                RotationDirection = System.Convert.ToInt32(rotationIndexAsObj);
                UpdateTheArt();
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveData = base.GetSaveData();

            saveData[BlastIndexKey] = BlastIndex;
            saveData[RotationIndexKey] = RotationDirection;

            return saveData;
        }
        #endregion

        #region Props

        public int BlastIndex
        {
            set { m_blastIndex = value; }
            get { return m_blastIndex; }
        }

        public int RotationDirection
        {
            set { m_rotationDirection = value;
                // Normalizes the value to 1 or -1, with 0 treated as 1: 5 becomes 1, -3 becomes -1
                // and 0 becomes 1.
                if (m_rotationDirection == 0)
                    m_rotationDirection = 1;
                if (m_rotationDirection > 1)
                    m_rotationDirection = 1;
                if (m_rotationDirection < -1)
                    m_rotationDirection = -1;

            }
            get { return m_rotationDirection; }
        }

        /// <summary>
        /// Plays the rotate sound if one is assigned, tweens the art to the angle for the current
        /// index over 0.2 seconds, and then points the editor arrow; this also runs on spawn and
        /// load.
        /// </summary>
        public void UpdateTheArt()
        {
            m_artworkScript = null;
            switch (BlastIndex)
            {
                // Index -1 and the default case both use the -225 degree pose and are rewritten so
                // the turn cycle wraps. With direction -1, 0 steps to -1 and is rewritten to 2, so
                // the next turn gives 1. With direction 1, 1 steps to 2 and is rewritten to -1, so
                // the next turn gives 0.
                case (-1):
                    if (m_obstacleRoateSFX)
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);

                    bubbleArt.transform.DORotate(new Vector3(0, 0, -225), 0.2f);
                    if (RotationDirection < 0)
                        BlastIndex = 2;;
                    break;
                case(0):
                    if (m_obstacleRoateSFX)
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);

                    bubbleArt.transform.DORotate(new Vector3(0, 0, 0), 0.2f);
                   
                    break;
                case (1):
                    if (m_obstacleRoateSFX)
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);

                    bubbleArt.transform.DORotate(new Vector3(0, 0, 225), 0.2f);
                   
                    break;
                default:
                    if (m_obstacleRoateSFX)
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);

                    bubbleArt.transform.DORotate(new Vector3(0, 0, -225), 0.2f);
                    if (RotationDirection > 0)
                        BlastIndex = -1;
                  
                    break;

            }

            // Looked up again on every art update; art without the script leaves the arrow as it
            // is.
            m_artworkScript = bubbleArt.GetComponentInChildren<ThreeWayBlastEditorScript>();
            if(m_artworkScript != null)
            {
                if(RotationDirection > 0)
                    m_artworkScript.RotateArrowRight();
                else
                    m_artworkScript.RotateArrowLeft();
            }
            HandleOnScreenEnter();
        }

        #endregion
        #region Activation

        /// <summary>
        /// Builds three steps of target cells. Step 0 holds the two cells one move along each blast
        /// vector, and each later step adds both vectors to every cell of the step before it, with
        /// the HashSet dropping any cell reached twice.
        /// </summary>
        public override void Activate()
        {
            const int k_maxSteps = 3;

            HashSet<VectorHex>[] tilesToCheck = new HashSet<VectorHex>[k_maxSteps];
            //Slight Optimization to remove new VectorHex() by making a static 
            //function in the VectorHex class.
            VectorHex[] vectorDir = GetBlastDirectionVectors(BlastIndex);

            for (int i = 0; i < tilesToCheck.Length; ++i)
            {
                tilesToCheck[i] = new HashSet<VectorHex>();
                if(i == 0)
                {
                    tilesToCheck[i].Add(this.Position + vectorDir[0]);
                    tilesToCheck[i].Add(this.Position + vectorDir[1]);
                }
                else
                {
                    foreach (var cell in tilesToCheck[i-1])
                    {
                        // For each cell touched in the previous step we want to add the two new vectors towards our directions
                        tilesToCheck[i].Add(cell + vectorDir[0]);
                        tilesToCheck[i].Add(cell + vectorDir[1]);
                    }
                }
            }

            for (int i = 0; i < tilesToCheck.Length; ++i)
            {
                //Go through all our cells to check and make them pop after a while
                var currentCells = tilesToCheck[i];

                foreach (var cell in currentCells)
                {
                    // Skips off-board and empty cells, and also dropped, popped, unpoppable and
                    // non-BaseBubble occupants; every other bubble returned for the cell is
                    // scheduled with the delay for its step.
                    if (!board.IsValidGridPosition(cell))
                        continue;

                    var cellBubbles = board.GetCells(cell);
                    if (cellBubbles == null || cellBubbles.Count == 0)
                        continue;

                    foreach (var b in cellBubbles)
                    {
                        if (b.isDropped || b.isPopped)
                            continue;

                        if (!b.isPoppable)
                            continue;

                        BaseBubble bBB = b as BaseBubble;
                        if (bBB == null)
                            continue;

                        bBB.SchedulePop(m_startDelay + i*m_intervalDelay, bBB.isChainable);
                    }
                }
            }
            //Since, we are a bubble, we need to make sure that we are being popped too.
            SchedulePop(0, false);
            base.Activate();
        }

        protected override IEnumerator PopAnimationSequence()
        {
            if (m_blastSFX)
                AudioManager.instance.PlaySoundEffect(m_blastSFX);
            
            // The collider and art are switched off before the wait for the VFX, so the bubble
            // stops colliding and disappears while the effect plays.
            if (collider2d != null)
                collider2d.enabled = false;
            if (bubbleArt != null)
                bubbleArt.SetActive(false);

            if(m_blastVFX)
            {
                // Load the efffect from the pool manager
                GameObject effect = PoolManager.GetInstance(m_blastVFX);

                // get the particle system from the effect gameObject
                ParticleSystem effectParticleSystem = effect.GetComponentInChildren<ParticleSystem>();

                // Grep the corresponding position from the valve art
                if (bubbleArt != null)
                {
                    ThreeWayBubbleArtPoolable valve = bubbleArt.GetComponent<ThreeWayBubbleArtPoolable>();
                    valve.transform.rotation = Quaternion.identity;
                    // Index 0 uses the top anchor, 1 uses the right anchor, and every other value,
                    // including -1 and 2, uses the left anchor, matching GetBlastDirectionVectors.
                    if (BlastIndex == 0)
                        effect.transform.parent = valve.TopPosition;
                    else if(BlastIndex == 1)
                        effect.transform.parent = valve.RightPosition;
                    else
                        effect.transform.parent = valve.LeftPosition;
                }

                // position the effect
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localScale = Vector3.one;
                effect.transform.localRotation = Quaternion.identity;
                // Unparent the VFX (so it doesn't get destroyed due to the chain reaction)
                effect.transform.SetParent(null);

                // Wait for the effect to be done playing
                while (effectParticleSystem.isPlaying)
                {
                    // The coroutine stays alive until the particle system stops, and only then
                    // returns the effect to the pool.
                    yield return null;
                }

                // Kill the effect
                PoolManager.PoolObject(effect);
            }
        }

        /// <summary>
        /// Index 0 gives up-left and up-right, 1 gives right and down-right, and any other value
        /// gives left and down-left; a new array is allocated on each call.
        /// </summary>
        private static VectorHex[] GetBlastDirectionVectors(int blastIndex)
        {
            switch (blastIndex)
            {
                case 0:
                    return new VectorHex[] { VectorHex.UpLeft, VectorHex.UpRight };
                case 1:
                    return new VectorHex[] { VectorHex.Right, VectorHex.DownRight };
            }

            return new VectorHex[] { VectorHex.Left, VectorHex.DownLeft };
        }


        #endregion

        public void OnTurnEnd()
        {
            // Adds the direction to the raw index before UpdateTheArt, which rewrites an index of
            // 2 or -1 so the cycle stays within three poses.
            BlastIndex += RotationDirection;
            UpdateTheArt();
        }
    }
}
