/*
 * Defines a bubble that switches between primed and unprimed at the end of every turn and shows
 * the state through an Animator bool. When activated while primed, it schedules pops on every
 * poppable bubble within two hex steps after a short delay, then explodes with its own effect.
 * Unprimed, it pops normally. A touch from a thrown bubble is recorded first and turned into
 * activation afterwards. The primed flag is saved and loaded, and the level-editor paintable at
 * the end of the file sets it on bubbles it places or repaints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;

using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class PrimeExplodeBubble : BaseBubble, IHandleTurnEnd, IHandleTurnStart, IHandleBubbleTouchBeforeActivation, IHandleBubbleTouchAfterActivation
    {
        [SerializeField]
        private GameObject m_artPrefab;

        [SerializeField]
        protected GameObject m_explosionEffectPrefab;

        [SerializeField]
        private AudioClip m_explodeSfx;

        /// <summary>
        /// Backing field for primed. The setter pushes every change to the Animator, so the art has
        /// to be set up, as OnSpawn does, before primed is assigned.
        /// </summary>
        private bool m_primed;
        public bool primed
        {
            get { return m_primed; }
            set
            {
                m_primed = value;
                UpdateAnimator();
            }
        }

        /// <summary>
        /// Set when a thrown bubble touches this one, and read in the after-activation callback.
        /// OnSpawn clears it so a pooled reuse starts untouched.
        /// </summary>
        private bool m_isTouchedByThrownBubble;
        /// <summary>
        /// Delay in seconds before bubbles caught in the primed blast pop.
        /// </summary>
        private float m_aoeExplodeDelay = .2f;

        /// <summary>
        /// The string "primed" is both the save-data key and the Animator bool parameter that
        /// UpdateAnimator sets.
        /// </summary>
        private const string saveDataPrimedKey = "primed";
        private Animator m_artAnimator;

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            m_isTouchedByThrownBubble = true;
        }

        /// <summary>
        /// Activates only if a thrown bubble touched this bubble earlier and it is still on the
        /// board, not popped and poppable.
        /// </summary>
        public void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if(m_isTouchedByThrownBubble && isDropped == false && isPopped == false && this.isPoppable == true)
            {
                Activate();
            }
        }

        /// <summary>
        /// When primed, scans every grid position within range 2, skips invalid positions, empty
        /// cells and this bubble, and schedules each poppable, undropped, unpopped bubble to pop
        /// after m_aoeExplodeDelay. Its chain flag comes from the bubble's own isChainable. Primed
        /// or not, the bubble then schedules its own pop with no delay and no chaining.
        /// </summary>
        public override void Activate()
        {
            if (primed)
            {
                VectorHex[] AOEpositions = this.Position.GetInRange(2);
                for (int i = 0; i < AOEpositions.Length; i++)
                {
                    if (board.IsValidGridPosition(AOEpositions[i]) == false)
                        continue;
                    List<IBubble> bubblesAtCoordinate = board.GetCells(AOEpositions[i]);
                    if (bubblesAtCoordinate == null || bubblesAtCoordinate.Count == 0)
                        continue;
                    foreach (IBubble _bubble in bubblesAtCoordinate)
                    {
                        if (_bubble == (IBubble)this)
                            continue;
                        if (_bubble.isDropped == false && _bubble.isPopped == false && _bubble.isPoppable == true)
                        {
                            BaseBubble _baseBubble = _bubble as BaseBubble;
                            // Only BaseBubble instances are scheduled, because the chain flag
                            // comes from BaseBubble.isChainable.
                            if (_baseBubble == null)
                                continue;
                            _bubble.SchedulePop(m_aoeExplodeDelay, _baseBubble.isChainable);
                        }
                    }
                }
            }
            SchedulePop(0f, false);
            base.Activate();
        }

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            // The Animator is read from the art just created by SetArt. A missing Animator is
            // logged only, so later primed changes would then fail in UpdateAnimator.
            m_artAnimator = bubbleArt.GetComponent<Animator>();
            if (m_artAnimator == null)
            {
                Debug.LogError("PrimeExplodeBubble was expecting an animator on it's art!");
            }

            m_isTouchedByThrownBubble = false;
            base.OnSpawn();
        }

        public void OnTurnStart()
        {
            UpdateAnimator();
        }

        void UpdateAnimator()
        {
            m_artAnimator.SetBool(saveDataPrimedKey, primed);
        }

        /// <summary>
        /// Unprimed, it plays the pop sound only when the bubble was dropped, then runs the base
        /// pop animation. Primed, it plays the explode sound, attaches a pooled explosion effect,
        /// hides the art and disables the collider. It waits until the effect's particle system
        /// stops, then returns the effect to the pool.
        /// </summary>
        protected override IEnumerator PopAnimationSequence()
        {
            if (primed == false)
            {
                if (isDropped && this.popSfx != null)
                {
                    AudioManager.instance.PlaySoundEffect(popSfx, popSfxVolume);
                }
                yield return StartCoroutine(base.PopAnimationSequence());
            }
            else
            {
                if (m_explodeSfx != null)
                {
                    AudioManager.instance.PlaySoundEffect(this.m_explodeSfx);
                }
                GameObject popEffect = QuameVio.BubbleShooter.PoolManager.GetInstance(this.m_explosionEffectPrefab);
                ParticleSystem particleSystem = null;
                if (popEffect == null)
                {
                    LogIt.Error(this, "null popEffect");
                }
                else
                {
                    // The effect is first zeroed in local space under the bubble so it starts at
                    // the bubble's position.
                    popEffect.transform.parent = this.gameObject.transform;
                    popEffect.transform.localPosition = Vector3.zero;
                    popEffect.transform.localScale = Vector3.one;
                    popEffect.transform.localRotation = Quaternion.identity;
                    // A bubble still placed on the grid moves the effect to the board's bubble
                    // container, keeping its world position, so the effect stays where the bubble
                    // was. A dropped or unplaced bubble keeps the effect under itself.
                    if (row != -1 && col != -1 && !isDropped)
                    {
                        popEffect.transform.parent = board.bubbleContainer;
                    }
                    particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
                    particleSystem.Play();
                }

                if (collider2d != null)
                {
                    collider2d.enabled = false;
                }

                if (bubbleArt != null)
                {
                    bubbleArt.SetActive(false);
                }

                // Waits frame by frame for the particles to finish, and stops early if the bubble
                // is deactivated during the wait.
                while (particleSystem != null && particleSystem.isPlaying)
                {
                    yield return null;
                    if (this.gameObject.activeInHierarchy == false)
                    {
                        LogIt.Error(this, "Unexpected destroy.");
                        yield break;
                    }
                }

                QuameVio.BubbleShooter.PoolManager.PoolObject(popEffect);
            }

        }

        /// <summary>
        /// Runs at each turn end, so a bubble primed on one turn is unprimed on the next and the
        /// other way round. The setter updates the Animator.
        /// </summary>
        public void OnTurnEnd()
        {
            //Change hide/show animator state
            primed = !primed;
        }

        /// <summary>
        /// If the key is missing, primed keeps its current value. If the key is present, the setter
        /// runs and updates the Animator.
        /// </summary>
        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            object obj = null;
            if (saveData.TryGetValue(saveDataPrimedKey, out obj))
            {
                primed = Convert.ToBoolean((bool)obj);
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> dictionary = base.GetSaveData();

            dictionary[saveDataPrimedKey] = primed;

            return dictionary;
        }
    }
}

namespace QuameVio.BubbleShooter.LevelEditor
{
    /// <summary>
    /// Level-editor brush that places PrimeExplodeBubbles with the primed value set on the brush.
    /// </summary>
    public class PrimeExplodeBubblePaintable : BubblePaintable
    {
        [SerializeField]
        private bool primed;

        /// <summary>
        /// If the clicked cell already holds a bubble of the same type on the same layer, the fresh
        /// bubble from GetBubble is destroyed and only the existing bubble's primed flag is
        /// changed. Otherwise the new bubble is placed and given the brush's primed value.
        /// </summary>
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble bubble = GetBubble(levelEditor);
            IBubble existingBubble = levelEditor.board.GetCell(gridPosition, bubble.layer);
            if (existingBubble != null && existingBubble.bubbleType == bubble.bubbleType)
            {
                Destroy(bubble.gameObject);
                QuameVio.Lannodex.PrimeExplodeBubble primeExplode = existingBubble as QuameVio.Lannodex.PrimeExplodeBubble;
                if (primeExplode == null)
                {
                    Debug.LogError("How did we get a matching bubble but it's not a PrimeExplodeBubble?");
                    return;
                }
                primeExplode.primed = this.primed;
            }
            else
            {
                SetCell(levelEditor.board, gridPosition, bubble);
                QuameVio.Lannodex.PrimeExplodeBubble primeExplode = bubble as QuameVio.Lannodex.PrimeExplodeBubble;
                if (primeExplode == null)
                {
                    Debug.LogError("How are we trying to put down something that is not a PrimeExplodeBubble?");
                    return;
                }
                primeExplode.primed = this.primed;
            }
        }
    }
}
