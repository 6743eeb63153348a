/*
 * A popup that plays a cutscene as a sequence of dialogue lines. RunCinematic only stores the
 * CinematicData, and the coroutine that walks the lines starts when the popup's intro begins. For
 * each line it fills the text and speaker name on the left or right side and sets an animator
 * integer that selects the side. It reloads that side's avatar when the speaker changes, raises
 * NextDialogueEvent and then waits for any key press. After the last line, or on
 * SkipCinematicRoutine, the state is cleared and DoneEvent fires, while disabling the popup clears
 * the state without firing it.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// This is a cinematic popup.<br/>
    /// <br/>
    /// Cinematic popups take cinematic data to run:<br/>
    ///  - A list of dialogue data, which includes text id lines and portrait settings.<br/>
    /// </summary>
    public class CinematicPopup : AnimatorPopup
    {
        [SerializeField] private Text m_leftDialogueText;
        [SerializeField] private Text m_rightDialogueText;
        [SerializeField] private Text m_leftCharacterNameText;
        [SerializeField] private Text m_rightCharacterNameText;

        [SerializeField] private Animator cinemaAnimator;
        /// <summary>
        /// An animator integer parameter that holds the current side; portraitPosition casts
        /// LeftRight to and from it, so Left is 0 and Right is 1.
        /// </summary>
        [SerializeField] private string leftRightPropertyName = "Left";
        [SerializeField] private Image leftPortrait;
        [SerializeField] private Image rightPortrait;
        [SerializeField] private AudioClip m_dialogueAdvanceSfx;
        [SerializeField] private SmurfDatabase m_smurfDb;

        private CinematicData m_cinematicData;
        private Coroutine runningCinematicCoroutine;
        /// <summary>
        /// The index of the next line to display; it is incremented as soon as a line is shown.
        /// </summary>
        private int m_dialogueIndex;

        [SerializeField] private SmurfThumbnailIconDatabase m_thumbnailDatabase;
        [SerializeField] private Image m_leftAvatarImage;
        [SerializeField] private Image m_rightAvatarImage;
        /// <summary>
        /// The npc id whose avatar is loaded on each side. UpdatePortraitImage compares it to skip
        /// reloading, and OnDisable clears it.
        /// </summary>
        private string m_leftNpcLoadedId = string.Empty;
        private string m_rightNpcLoadedId = string.Empty;

        /// <summary>
        /// The getter reads back from the animator, so DisplayDialogueIndex checks the side it has
        /// just written.
        /// </summary>
        private LeftRight portraitPosition
        {
            get { return (LeftRight) cinemaAnimator.GetInteger(leftRightPropertyName); }
            set { cinemaAnimator.SetInteger(leftRightPropertyName, (int) value); }
        }

        public event Action DoneEvent;
        public event Action<int> NextDialogueEvent;
        #region popup open routine

        /// <summary>
        /// Stores the cinematic data to run once the popup intro starts
        /// </summary>
        /// <param name="cinemaData">Cinematic data with the dialogue lines to display (typically used in cutscenes)</param>
        public void RunCinematic(CinematicData cinemaData)
        {
            // A null input fires DoneEvent at once so that listeners are not left waiting.
            if (cinemaData == null)
            {
                LogIt.Error("CinematicPopup", "Cannot display a null cinemaData");
                DispatchDoneEvent();
                return;
            }

            // While data is pending or playing, a second call is ignored and fires no DoneEvent;
            // the first cinematic keeps going.
            if (runningCinematicCoroutine != null || m_cinematicData != null)
            {
                LogIt.Error(this, "Cannot run a cinematic when one is already running");
                return;
            }
            
            // Playback starts in OnIntroStart, so this must be called before the intro begins;
            // otherwise the data waits for the next intro or is dropped by OnDisable.
            m_cinematicData = cinemaData;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            if (m_cinematicData != null && runningCinematicCoroutine == null)
            {
                runningCinematicCoroutine = StartCoroutine(CinematicRoutine(m_cinematicData));
            }
        }

        private void OnDisable()
        {
            //These cached avatar images are WEIRDLY coupled to this popup's enable state
            m_leftAvatarImage.enabled = false;
            m_rightAvatarImage.enabled = false;
            // Clearing the loaded ids makes the next cinematic reload both avatars, since the
            // images were just hidden.
            m_leftNpcLoadedId = string.Empty;
            m_rightNpcLoadedId = string.Empty;
            //Reset the cinematics (probably already should have been done)
            runningCinematicCoroutine = null;
            // Dropping the handle and the data lets RunCinematic accept a new cinematic; DoneEvent
            // is not raised on this path.
            m_cinematicData = null;
        }

        private IEnumerator CinematicRoutine(CinematicData cinemaData)
        {
            m_dialogueIndex = 0;
            
            // No line is shown until the object is active in the hierarchy.
            while (gameObject.activeInHierarchy == false)
            {
                yield return null;
            }
           
            while (m_dialogueIndex < cinemaData.dialogueLines.Length)
            {
                DisplayDialogueIndex(m_dialogueIndex++);
                // Waiting one frame first keeps the key press that advanced to this line, which
                // anyKeyDown still reports in that frame, from skipping it as well.
                yield return null;

                while(Input.anyKeyDown == false)
                {
                    yield return null;
                }
            }

            // Reached only after the key press that follows the last line.
            FinishCinematicRoutine();
        }

        public void SkipCinematicRoutine()
        {
            if (runningCinematicCoroutine != null)
            {
                // Stopping first means no further line appears after DoneEvent. With no routine
                // running the call does nothing, even if data is pending.
                StopCoroutine(runningCinematicCoroutine);
                FinishCinematicRoutine();
            }
        }


        private void FinishCinematicRoutine()
        {
            // State is cleared before DoneEvent fires, so a handler can call RunCinematic again.
            runningCinematicCoroutine = null;
            m_cinematicData = null;

            DispatchDoneEvent();
        }

        #endregion

        #region interface
        private void DispatchDoneEvent()
        {
            if (DoneEvent != null)
            {
                DoneEvent();            
            }
        }

        private void DispatchNextDialogueEvent(int dialogueIndex)
        {
            if (NextDialogueEvent != null)
            {
                NextDialogueEvent(dialogueIndex);
            }
        }
        #endregion

        #region dialogue display
        private void DisplayDialogueIndex(int dialogueIndex)
        {
            if (m_dialogueAdvanceSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_dialogueAdvanceSfx);
            }

            // Reads the field rather than the routine's parameter; both refer to the same data
            // while a cinematic plays.
            DialogueData currentDialogue = m_cinematicData.dialogueLines[dialogueIndex];
            // Writing the animator parameter picks the visible side, and the branch below reads it
            // back.
            portraitPosition = currentDialogue.portraitSide;

            if (portraitPosition == LeftRight.Right)
            {
                if (Localization.HasTextId(currentDialogue.dialogue))
                {
                    if (currentDialogue.data != null)
                    {
                        // The data array fills the placeholders in the localized text, so {0}
                        // becomes data[0].
                        m_rightDialogueText.text = string.Format(Localization.GetText(currentDialogue.dialogue), currentDialogue.data);
                    }
                    else
                    {
                        m_rightDialogueText.text = Localization.GetText(currentDialogue.dialogue);
                    }
                }
                else
                {
                    m_rightDialogueText.text = string.Empty;
                    LogIt.Error("CinematicPopup", "Missing TextId for " + currentDialogue.dialogue);
                }
                
                SmurfData smurfData2;
                // The return value is ignored and the out value decides; on failure the side's
                // previous name text stays in place.
                m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out smurfData2);
                if (smurfData2 != null)
                {
                    m_rightCharacterNameText.text = Localization.GetText(smurfData2.nameLocalizationId);
                }
                else
                {
                    LogIt.Error(this, "smurfData is null");
                }
            }
            else
            {
                if (Localization.HasTextId(currentDialogue.dialogue))
                {
                    if (currentDialogue.data != null)
                    {
                        m_leftDialogueText.text = string.Format(Localization.GetText(currentDialogue.dialogue), currentDialogue.data);
                    }
                    else
                    {
                        m_leftDialogueText.text = Localization.GetText(currentDialogue.dialogue);
                    }
                }
                else
                {
                    m_leftDialogueText.text = string.Empty;
                    LogIt.Error("CinematicPopup", "Missing TextId for " + currentDialogue.dialogue);
                }

                SmurfData smurfData;
                m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out smurfData);
                if (smurfData != null)
                {
                    m_leftCharacterNameText.text = Localization.GetText(smurfData.nameLocalizationId);
                }
                else
                {
                    LogIt.Error(this, "smurfData is null");
                }
            }

            // The avatar update switches on portraitSide directly instead of reading the animator.
            UpdatePortraitImage(currentDialogue);
            DispatchNextDialogueEvent(dialogueIndex);
        }

        private void UpdatePortraitImage(DialogueData currentDialogue)
        {
            switch (currentDialogue.portraitSide)
            {
                case LeftRight.Left:
                    // The sprite is reloaded only when the speaker on this side changes or the
                    // popup has been disabled since it was loaded. The
                    // loaded id is recorded even when the lookup fails, so an unknown npc leaves a
                    // blank sprite without retrying.
                    if(m_leftNpcLoadedId != currentDialogue.npcId)
                    {
                        m_leftAvatarImage.sprite = null;
                        m_leftNpcLoadedId = currentDialogue.npcId;
                        SmurfData smurfData;
                        if (m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out smurfData))
                        {
							m_leftAvatarImage.sprite = m_thumbnailDatabase.GetSprite(currentDialogue.npcId);
                            m_leftAvatarImage.enabled = true;
                        }
                    }
                    break;
                case LeftRight.Right:
                    // Uses the same caching as the left side, tracked separately, so each side
                    // keeps its own speaker.
                    if (m_rightNpcLoadedId != currentDialogue.npcId)
                    {
                        m_rightAvatarImage.sprite = null;
                        m_rightNpcLoadedId = currentDialogue.npcId;
                        SmurfData smurfData;
                        if (m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out smurfData))
                        {
							m_rightAvatarImage.sprite = m_thumbnailDatabase.GetSprite(currentDialogue.npcId);
                            m_rightAvatarImage.enabled = true;
                        }
                    }
                    break;
                // Reached only if portraitSide holds an integer outside the enum, such as a bad
                // serialized value.
                default:
                    LogIt.Error(this, "Wow something went really wrong. currentDialogue.portraitSide: " + currentDialogue.portraitSide);
                    break;
            }
        }
        #endregion
    }
}
