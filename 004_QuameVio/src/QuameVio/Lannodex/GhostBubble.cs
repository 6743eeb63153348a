/*
 * Runs a ghost bubble on layer 1 that covers a layer-0 bubble, the affected bubble, and flips
 * between visible and invisible at every turn end. While it is invisible in the game, it lifts the
 * affected bubble off the board, parents it under itself, hides it and disables its collider. When
 * it turns visible, it puts that bubble back on layer 0. The affectedBubble setter subscribes to
 * that bubble's pop and drop events, so the ghost pops itself when the bubble goes. Visibility is
 * saved, loaded, and applied one frame after spawn or segment load.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class GhostBubble : BaseBubble, IHandleTurnStart, IHandleTurnEnd
    {
        #region UnityEditor API
        /// <summary>
        /// Instantiated in OnSpawn. It should contain an Animator and at least one Spine
        /// SkeletonAnimation, because the visibility and color code calls both.
        /// </summary>
        [SerializeField] private GameObject artPrefab;
        #endregion

        #region Private members
        private Animator ArtAnimator { get; set; }
        private SkeletonAnimation[] SpineAnimations { get; set; }
        /// <summary>
        /// Set in OnSpawn from the active scene name. In the editor, visibility changes only drive
        /// the art and color and never edit the board.
        /// </summary>
        private bool isInLevelEditor = false;
        /// <summary>
        /// Current visibility. Load writes it without applying it; the IsVisible setter writes it
        /// and applies it.
        /// </summary>
        private bool m_IsVisible;
        /// <summary>
        /// Backing field for affectedBubble. Assign through the property so event bindings and
        /// renderer hiding stay in step.
        /// </summary>
        private IBubble m_affectedBubble;
        private const string VisibleKey = "GhostVis";
        /// <summary>
        /// The ghost reports layer 1, which leaves layer 0 of its position to the bubble it covers.
        /// </summary>
        private const int GhostLayer = 1;
        private const string InvisibleClipName = "idle_eyesShut";
        private const string VisibleClipName = "idle_eyesOpen";
        #endregion

        #region IBubble interface
        override public int layer { get { return GhostLayer; } }
        /// <summary>
        /// A hidden ghost cannot be popped, whatever the base class allows.
        /// </summary>
        override public bool isPoppable { get { return IsVisible && base.isPoppable; } }
        /// <summary>
        /// Color passes through to the affected bubble, which is looked up on layer 0 the first
        /// time it is needed. With no bubble there, reads return colorless and writes are dropped
        /// with an error.
        /// </summary>
        override public BubbleColorMask bubbleColorMask {
            get
            {
                if (affectedBubble == null)
                {
                    affectedBubble = FindAffectedBubble();
                    if (affectedBubble == null)
                    {
                        LogIt.Warn(this, "Null _mAffectedBubble. Cannot get bubbleColorMask.");
                        return BubbleColorMask.colorless;
                    }
                }
                return affectedBubble.bubbleColorMask;
            }
            set
            {
                if (affectedBubble == null)
                {
                    affectedBubble = FindAffectedBubble();
                    if (affectedBubble == null)
                    {
                        LogIt.Error(this, "Null _mAffectedBubble. Cannot set bubbleColorMask.");
                        return;
                    }
                }
                affectedBubble.bubbleColorMask = value;
            }
        }

        /// <summary>
        /// Looks only at layer 0 of the ghost's own position.
        /// </summary>
        private IBubble FindAffectedBubble()
        {
            return board.GetCell(Position, 0);
        }


        /// <summary>
        /// A falling ghost is popped instead, so the bubbles it covers are popped as well.
        /// </summary>
        override public void Drop()
        {
            Pop();
        }
        #endregion

        #region MonoBehaviour API
        /// <summary>
        /// While the ghost and its affected bubble are both still in play, this sets the bubble's
        /// collider to match visibility every frame, overriding any other change to it.
        /// </summary>
        private void Update()
        {
            if (isPopped)
            {
                return;
            }
            if (affectedBubble == null)
            {
                return;
            }
            if (affectedBubble.isPopped)
            {
                return;
            }
            if (affectedBubble.isDropped)
            {
                return;
            }

            if (affectedBubble.collider2d == null)
            {
                return;
            }
            affectedBubble.collider2d.enabled = IsVisible;
        }
        #endregion

        #region IBubble interface
        /// <summary>
        /// Shows and pops whatever is on layer 0 here, then the affected bubble if it is a
        /// different bubble, and only then the ghost itself. Bubbles already popped, dropped or
        /// scheduled to pop are skipped. Renderers are re-enabled first because the affectedBubble
        /// setter hid them.
        /// </summary>
        override public void Pop()
        {
            IBubble underBubble = board.GetCell(Position, 0);

            if (underBubble != null)
            {
                if (!underBubble.isScheduledToPop && !underBubble.isDropped && !underBubble.isPopped)
                {
                    foreach (var renderer in underBubble.bubbleArt.GetComponentsInChildren<Renderer>())
                    {
                        renderer.enabled = true;
                    }
                    underBubble.Pop();
                }
            }

            if (affectedBubble != null)
            {
                if (underBubble != affectedBubble)
                {
                    if (!affectedBubble.isScheduledToPop && !affectedBubble.isDropped && !affectedBubble.isPopped)
                    {
                        foreach (var renderer in affectedBubble.bubbleArt.GetComponentsInChildren<Renderer>())
                        {
                            renderer.enabled = true;
                        }
                        affectedBubble.Pop();
                        // Clearing through the setter unsubscribes from that bubble's events.
                        affectedBubble = null;
                    }
                }
            }

            base.Pop();
        }

        /// <summary>
        /// Art and its components must exist before any visibility update, and the editor flag must
        /// be set before the coroutine choice below.
        /// </summary>
        override public void OnSpawn()
        {
            base.OnSpawn();
            SetArt(artPrefab, artPlacement);
            ArtAnimator = bubbleArt.GetComponentInChildren<Animator>();
            if (ArtAnimator == null)
            {
                LogIt.Error(this, "Missing an ArtAnimator.");
            }
            SpineAnimations = bubbleArt.GetComponentsInChildren<Spine.Unity.SkeletonAnimation>();
            if (SpineAnimations == null || SpineAnimations.Length <= 0)
            {
                LogIt.Error(this, "Missing SpineAnimations.");
            }
            // The name is lowercased first, so a scene named LevelEditor also matches.
            isInLevelEditor = SceneManager.GetActiveScene().name.ToLower().Contains("leveleditor");
            if (InLevelEditor)
            {
                StartCoroutine(UpdateEditorArtRoutine());
            }
            AddLock();
            // Visibility is applied one frame later.
            StartCoroutine(DelayUpdateVisiblity());
        }

        /// <summary>
        /// In the editor, this re-applies visibility at random intervals of zero to one second for
        /// as long as the editor flag stays true.
        /// </summary>
        private IEnumerator UpdateEditorArtRoutine()
        {
            if (!InLevelEditor)
            {
                yield break;
            }
            while(InLevelEditor)
            {
                UpdateVisibility();
                yield return new WaitForSeconds(Random.value);
            }
        }

        /// <summary>
        /// Re-applies the current state without changing it.
        /// </summary>
        public void OnTurnStart()
        {
            UpdateVisibility();
        }

        /// <summary>
        /// Flips visibility. The setter already applies it, so UpdateVisibility runs twice per turn
        /// end.
        /// </summary>
        public void OnTurnEnd()
        {
            IsVisible = !IsVisible;
            UpdateVisibility();
        }
        #endregion

        #region private functions
        /// <summary>
        /// In the game, this pops the ghost if the affected bubble is gone or none can be found.
        /// Otherwise it disables the bubble's collider, removes layer 0 from the board and
        /// reparents the bubble under the ghost. Color and the closed-eyes art are then set in both
        /// the editor and the game.
        /// </summary>
        private void MakeInvisible()
        {
            if (!InLevelEditor)
            {
                if (isPopped || isScheduledToPop || isDropped)
                {
                    return;
                }
                if (affectedBubble != null)
                {
                    // The covered bubble has already popped or dropped, so the ghost goes too.
                    if (affectedBubble.isPopped || affectedBubble.isDropped)
                    {
                        RemoveLock();
                        Pop();
                        return;
                    }
                }
                if (affectedBubble == null)
                {
                    // Assigning through the setter binds events, hides renderers and sets the
                    // color.
                    affectedBubble = board.GetCell(Position, 0);
                    if (affectedBubble == null)
                    {
                        LogIt.Error(this, "GhostBubble at Position " + Position + " could not find an underBubble");
                        Pop();
                        return;
                    }
                }
                if (affectedBubble.collider2d == null)
                {
                    LogIt.Error(this, "Expected a collider2d");
                }
                else
                {
                    affectedBubble.collider2d.enabled = false;
                }
                // If another bubble occupies layer 0, it is removed along with the cell and popped
                // after 0.65 s. Only the affected bubble is kept under the ghost.
                IBubble underBubble = board.GetCell(Position, 0);
                if (underBubble != null)
                {
                    board.RemoveCell(Position, 0);
                    if (affectedBubble != null)
                    {
                        if (affectedBubble != underBubble)
                        {
                            underBubble.SchedulePop(0.65f, false);
                        }
                    }
                    affectedBubble.gameObject.transform.SetParent(transform);
                }
            }
            if (affectedBubble == null && board == null)
            {
                if (!InLevelEditor)
                {
                    LogIt.Error(this, "No AffectedBubble and no board is available to get one.");
                }
            }
            else
            {
                // Color comes from the affected bubble and falls back to the layer-0 bubble.
                var underBubble = affectedBubble;
                if (underBubble == null)
                {
                    underBubble = board.GetCell(Position, 0);
                    if (underBubble == null)
                    {
                        LogIt.Error(this, "How does the ghost at " + Position + " we not have an AffectedBubble nor an under?");
                    }
                }
                SetColorBasedOn(underBubble);
            }
            ArtAnimator.SetBool("IsVisible", false);
            PlaySpineAnimationClip(InvisibleClipName);
        }

        /// <summary>
        /// Starts the given clip looping on track 0 of every Spine animation and enables each one.
        /// Null entries or entries without a state are logged and skipped.
        /// </summary>
        private void PlaySpineAnimationClip(string animClipName)
        {
            if (SpineAnimations == null || SpineAnimations.Length <= 0)
            {
                LogIt.Error(this, "missing SpineAnimations");
                return;
            }
            foreach (var spineAnim in SpineAnimations)
            {
                if (spineAnim == null || spineAnim.state == null)
                {
                    LogIt.Error(this, "missing spineAnim.state.");
                    continue;
                }
                spineAnim.state.SetAnimation(0, animClipName, true);
                spineAnim.enabled = true;
            }
        }

        /// <summary>
        /// In the editor, only art and color change. In the game there are three cases. If layer 0
        /// is empty, the lifted bubble returns there with its collider on. If layer 0 is filled and
        /// there is no affected bubble, the ghost just takes that bubble's color. If both exist, a
        /// different occupant is shown and popped, and the affected bubble overwrites the cell. The
        /// affected bubble's renderers are not re-enabled here.
        /// </summary>
        private void MakeVisible()
        {
            ArtAnimator.SetBool("IsVisible", true);
            PlaySpineAnimationClip(VisibleClipName);
            foreach (var spineAnim in SpineAnimations)
            {
                spineAnim.state.SetAnimation(0, VisibleClipName, true);
            }
            IBubble underBubble = board.GetCell(Position, 0);
            if (InLevelEditor)
            {
                SetColorBasedOn(underBubble);
            }
            else
            {
                if (underBubble == null)
                {
                    if (affectedBubble == null)
                    {
                        LogIt.Error(this, "What happened to the affected bubble?");
                        // With neither bubble present there is nothing to cover, so the ghost
                        // pops.
                        Pop();
                        return;
                    }
                    SetColorBasedOn(affectedBubble);
                    if (affectedBubble.collider2d != null)
                    {
                        affectedBubble.collider2d.enabled = true;
                    }
                    board.SetCell(Position, affectedBubble, 0);
                }
                else if (affectedBubble == null)
                {
                    SetColorBasedOn(underBubble);
                }
                else
                {
                    if (affectedBubble != underBubble)
                    {
                        foreach (var renderer in underBubble.bubbleArt.GetComponentsInChildren<Renderer>())
                        {
                            renderer.enabled = true;
                        }
                        underBubble.Pop();
                    }
                    SetColorBasedOn(affectedBubble);
                    board.SetCell(Position, affectedBubble, 0);
                    if (affectedBubble.collider2d != null)
                    {
                        affectedBubble.collider2d.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes all six animator color flags, so exactly one is true when the mask is a single
        /// color. For example, a blue mask gives IsBlue true and the other five false. A null
        /// bubble or any other mask clears all six and logs an error.
        /// </summary>
        void SetColorBasedOn(IBubble underBubble)
        {
            bool isBlue = false;
            bool isRed = false;
            bool isPurple = false;
            bool isGreen = false;
            bool isTeal = false;
            bool isYellow = false;
            if (underBubble != null)
            {
                switch (underBubble.bubbleColorMask)
                {
                    case BubbleColorMask.blue:
                        isBlue = true;
                        break;
                    case BubbleColorMask.green:
                        isGreen = true;
                        break;
                    case BubbleColorMask.purple:
                        isPurple = true;
                        break;
                    case BubbleColorMask.red:
                        isRed = true;
                        break;
                    case BubbleColorMask.teal:
                        isTeal = true;
                        break;
                    case BubbleColorMask.yellow:
                        isYellow = true;
                        break;
                    default:
                        LogIt.Error(this, "Could not find a single color for the GhostBubble. underBubble.bubbleColorMask: "
                            + underBubble.bubbleColorMask);
                        break;
                }
            }
            else
            {
                LogIt.Error(this, "GhostBubble.SetColorBasedOn(null)");
            }
            ArtAnimator.SetBool("IsBlue", isBlue);
            ArtAnimator.SetBool("IsGreen", isGreen);
            ArtAnimator.SetBool("IsPurple", isPurple);
            ArtAnimator.SetBool("IsRed", isRed);
            ArtAnimator.SetBool("IsTeal", isTeal);
            ArtAnimator.SetBool("IsYellow", isYellow);
        }

        private bool InLevelEditor {  get { return isInLevelEditor; } }
        #endregion

        #region ISaveable
        /// <summary>
        /// Restores visibility without applying it; the delayed coroutine applies it later. The
        /// stored value must be a boxed bool, or the cast throws.
        /// </summary>
        override public void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            object visibleObj = null;
            if (saveData.TryGetValue(VisibleKey, out visibleObj))
            {
                m_IsVisible = System.Convert.ToBoolean((bool)visibleObj);
            }
            else
            {
                LogIt.Error(this, "No visible key found.");
            }
        }

        override public Dictionary<string, object> GetSaveData()
        {
            var retVal = base.GetSaveData();
            retVal[VisibleKey] = IsVisible;
            return retVal;
        }
        #endregion

        #region FRIEND IMPL
        /// <summary>
        /// Every assignment applies the state at once, even when the value is unchanged.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return m_IsVisible;
            }
            set
            {
                m_IsVisible = value;
                UpdateVisibility();
            }
        }
        #endregion

        #region SPEC IMPL
        /// <summary>
        /// Applies the loaded visibility after one frame, the same way spawn does.
        /// </summary>
        public void OnSegmentLoaded()
        {
            StartCoroutine(DelayUpdateVisiblity());
        }

        private IEnumerator DelayUpdateVisiblity()
        {
            yield return null;
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            if (m_IsVisible)
            {
                MakeVisible();
            }
            else
            {
                MakeInvisible();
            }
        }

        /// <summary>
        /// The inverse of IsVisible; setting it applies visibility the same way.
        /// </summary>
        public bool IsInvisible
        {
            get
            {
                return !IsVisible;
            }
            set
            {
                IsVisible = !value;
            }
        }

        /// <summary>
        /// Returns early for the same bubble, so bindings are never doubled. Otherwise the old
        /// bubble is unsubscribed and its renderers shown. The new bubble sets the ghost's color,
        /// has its renderers hidden outside the editor and is subscribed to. Assigning null only
        /// releases the old bubble.
        /// </summary>
        private IBubble affectedBubble
        {
            get
            {
                return m_affectedBubble;
            }
            set
            {
                if(m_affectedBubble == value)
                {
                    return;
                }
                UnbindFrom(m_affectedBubble);
                if (m_affectedBubble != null)
                {
                    foreach (var renderer in m_affectedBubble.bubbleArt.GetComponentsInChildren<Renderer>())
                    {
                        renderer.enabled = true;
                    }
                }
                m_affectedBubble = value;
                if (m_affectedBubble != null)
                {
                    SetColorBasedOn(m_affectedBubble);
                    if (!InLevelEditor)
                    {
                        foreach (var renderer in m_affectedBubble.bubbleArt.GetComponentsInChildren<Renderer>())
                        {
                            renderer.enabled = false;
                        }
                    }
                }
                BindTo(m_affectedBubble);
            }
        }

        private void UnbindFrom(IBubble affectedBubble)
        {
            if (affectedBubble == null)
            {
                return;
            }
            affectedBubble.DropEvent -= HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent -= HandleAffectedBubbleDroppedOrPopped;
        }

        private void BindTo(IBubble affectedBubble)
        {
            if (affectedBubble == null)
            {
                return;
            }
            affectedBubble.DropEvent += HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent += HandleAffectedBubbleDroppedOrPopped;
        }

        /// <summary>
        /// Releases the bubble first so the ghost's own Pop does not pop it again, then pops the
        /// ghost unless it is already on its way out.
        /// </summary>
        private void HandleAffectedBubbleDroppedOrPopped(IBubble droppedOrPoppedBubble)
        {
            affectedBubble = null;
            if (!isScheduledToPop && !isDropped && !isPopped)
            {
                Pop();
            }
        }
        #endregion
    }
}
