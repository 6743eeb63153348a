/*
 * Plays a series of cinematics from a serialized database, one after another, inside a popup. Each
 * dialogue line shows localized text, a speaker name and an NPC portrait on the left or right
 * side. The popup's intro start calls RunNextCinematic, which starts a coroutine for the entry at
 * currentIndex. That coroutine shows one line per key press, then cleans up the portrait graphics
 * and calls RunNextCinematic again, so the cinematics chain. Once the index passes the last entry,
 * the DoneEvent listener is invoked. InitPopup must set the start index and the end bound before
 * the intro begins, and the skip and previous methods stop the running coroutine and move that
 * same index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
	public class CinematicDebugPopup : BubbleShooter.AnimatorPopup
	{
		/// <summary>
		/// Wraps the private event so that adding a second listener logs an error; the second
		/// listener is still added.
		/// </summary>
		public event Action DoneEvent
		{
			add
			{
				if (m_doneEvent != null)
				{ LogIt.Error(this, "Adding another DoneEvent listener"); }

				m_doneEvent += value;
			}
			remove { m_doneEvent -= value; }
		}

		private event Action m_doneEvent;

		/// <summary>
		/// Drops any DoneEvent listeners, warning if some were still attached, before the base
		/// class clears its own.
		/// </summary>
		public override void ClearListeners()
		{
			if (m_doneEvent != null)
			{
				LogIt.Warn(this, "Still had listeners on ClearListeners");
			}

			m_doneEvent = null;
			base.ClearListeners();
		}

		[SerializeField] private UnityEngine.UI.Text m_leftDialogueText;
		[SerializeField] private UnityEngine.UI.Text m_rightDialogueText;
		[SerializeField] private UnityEngine.UI.Text m_leftCharacterNameText;
		[SerializeField] private UnityEngine.UI.Text m_rightCharacterNameText;
		/// <summary>
		/// Name of the integer Animator parameter that portraitPosition reads and writes.
		/// </summary>
		[SerializeField] private string leftRightPropertyName = "Left";
		[SerializeField] private Animator cinemaAnimator;
		[SerializeField] private Image leftPortrait;
		[SerializeField] private Image rightPortrait;
		[SerializeField] private AudioClip m_dialogueAdvanceSfx;
		[SerializeField] private CinematicDatabase m_cinematicDb;
		[SerializeField] private Text m_dialogueIdText;
		[SerializeField] private SmurfDatabase m_smurfDb;

		/// <summary>
		/// Sets the index of the first cinematic to run and bounds the run at the database length.
		/// If this is never called, lastIndex stays 0, and the first RunNextCinematic dispatches
		/// DoneEvent at once.
		/// </summary>
		public void InitPopup(int _currentIndex)
		{
			currentIndex = _currentIndex;
			lastIndex = m_cinematicDb.cinematicData.Length;
		}

		/// <summary>
		/// Npc ids last requested for each portrait side; UpdatePortraitImage compares against them
		/// so a side keeps its graphic while the same NPC keeps speaking.
		/// </summary>
		private string m_leftNpcLoadedId = string.Empty;
		private string m_rightNpcLoadedId = string.Empty;

		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			RunNextCinematic();
		}

		/// <summary>
		/// Non-null while CinematicRoutine runs; RunCinematic checks it together with
		/// m_cinematicData to refuse overlapping runs.
		/// </summary>
		private Coroutine runningCinematicCoroutine;

		private CollectionNpcGraphicLoader m_npcGraphicLoaderLeft;
		private CollectionNpcGraphicLoader m_npcGraphicLoaderRight;
		private CollectNpcGraphicController m_leftGraphicController;
		private CollectNpcGraphicController m_rightGraphicController;
		/// <summary>
		/// Index of the next database entry to start; while a cinematic runs it points one past
		/// that cinematic's entry.
		/// </summary>
		private int currentIndex;
		private int lastIndex;

		/// <summary>
		/// Example: with three entries and currentIndex 2, this runs entry 2 and moves to 3; the
		/// next call finds 3 not below 3 and dispatches DoneEvent.
		/// </summary>
		public void RunNextCinematic()
		{
			if (currentIndex < lastIndex)
			{
					RunCinematic(m_cinematicDb.cinematicData[currentIndex]);
				currentIndex++;
			}
			else
			{
				DispatchDoneEvent();
			}
		}

		public void RunCinematic(CinematicData cinemaData)
		{
			// A null entry ends the whole series through DoneEvent rather than moving on to the
			// next entry.
			if (cinemaData == null)
			{
				LogIt.Error("CinematicPopup", "Cannot display a null cinemaData");

				DispatchDoneEvent();
				return;
			}

			if (runningCinematicCoroutine != null
			    || m_cinematicData != null)
			{
				LogIt.Error(this, "Cannot run a cinematic when one is already running");
				return;
			}

			// When the object is inactive, the data is stored but no coroutine is started.
			m_cinematicData = cinemaData;
			m_dialogueIdText.text = m_cinematicData.cinematicId;
			if (gameObject.activeInHierarchy)
			{
				runningCinematicCoroutine = StartCoroutine(CinematicRoutine(cinemaData));
			}
		}

		/// <summary>
		/// Creates each loader once and keeps it across later enable cycles.
		/// </summary>
		private void OnEnable()
		{
			if (m_npcGraphicLoaderLeft == null)
			{
				m_npcGraphicLoaderLeft = new CollectionNpcGraphicLoader(this);
			}

			if (m_npcGraphicLoaderRight == null)
			{
				m_npcGraphicLoaderRight = new CollectionNpcGraphicLoader(this);
			}
		}

		private void OnDisable()
		{
			if (m_leftGraphicController != null)
			{
				Destroy(m_leftGraphicController.gameObject);
			}
			
			if (m_rightGraphicController != null)
			{
				Destroy(m_rightGraphicController.gameObject);
			}
		}

		private IEnumerator CinematicRoutine(CinematicData cinemaData)
		{
			Debug.Log("Starting CinematicRoutine.");

			m_dialogueIndex = 0;

			// Waits for the popup to become active before showing the first line.
			while (!gameObject.activeInHierarchy)
			{
				yield return null;
			}

			// display the queue of dialogs
			while (m_dialogueIndex < cinemaData.dialogueLines.Length)
			{
				Debug.Log("Displaying cinematic dialogue line " + cinemaData.cinematicId + "_" + m_dialogueIndex);

				DisplayDialogueIndex(m_dialogueIndex++);

				// Yielding once before the key wait moves the check to the next frame, so the key
				// press that advanced to this line is not counted again.
				yield return null;
				while (Input.anyKeyDown == false)
				{
					yield return null;
				}
			}

			// Finishing also starts the next cinematic, which is how the entries chain.
			FinishCinematicRoutine();
		}

		/// <summary>
		/// Does nothing if no cinematic is running; otherwise it ends the current one and moves on
		/// to the next one.
		/// </summary>
		public void SkipCinematicRoutine()
		{
			if (runningCinematicCoroutine != null)
			{
				StopCoroutine(runningCinematicCoroutine);
				FinishCinematicRoutine();
			}
		}

		/// <summary>
		/// Example: while entry 3 runs, currentIndex is 4; stepping back 2 gives 2, and
		/// RunNextCinematic replays entry 2. While entry 0 runs, the index becomes -1, is clamped
		/// to 0, and entry 0 starts again.
		/// </summary>
		public void RunPrevCinematicRoutine()
		{
			if (runningCinematicCoroutine != null)
			{
				StopCoroutine(runningCinematicCoroutine);
				runningCinematicCoroutine = null;
				m_cinematicData = null;
			}

			//restart the cinematics cycle
			currentIndex -= 2; //step back 2 because RunNextCinematic adds another 1 to the running index
			if (currentIndex <= 0)
			{
				currentIndex = 0;
			}
			RunNextCinematic();
		}
		/// <summary>
		/// Both running fields are cleared before RunNextCinematic, because RunCinematic refuses to
		/// start while either is set.
		/// </summary>
		private void FinishCinematicRoutine()
		{
			Debug.Log("Completed CinematicRoutine.");

			runningCinematicCoroutine = null;
			m_cinematicData = null;

			if (m_leftGraphicController != null)
			{
				Destroy(m_leftGraphicController.gameObject);
			    m_leftGraphicController = null;
			}

			if (m_rightGraphicController != null)
			{
				Destroy(m_rightGraphicController.gameObject);
			    m_rightGraphicController = null;
			}

			RunNextCinematic();
		}

		/// <summary>
		/// Logs an error instead of invoking when no listener is attached.
		/// </summary>
		public void DispatchDoneEvent()
		{
			if (m_doneEvent == null)
			{
				LogIt.Error(this, "Done but no one noticed");
			}
			else
			{
				m_doneEvent();
			}
		}

		/// <summary>
		/// Stored as an integer parameter on the Animator, so setting it drives the animator's side
		/// state, and reading casts that parameter back to LeftRight.
		/// </summary>
		private LeftRight portraitPosition
		{
			get { return (LeftRight)cinemaAnimator.GetInteger(leftRightPropertyName); }
			set { cinemaAnimator.SetInteger(leftRightPropertyName, (int)value); }
		}

		private int m_dialogueIndex;
		private CinematicData m_cinematicData;
		/// <summary>
		/// Plays the advance sound, sets the side, fills the text and name fields on that side,
		/// then updates the portrait. Any side other than Right uses the left fields.
		/// </summary>
		private void DisplayDialogueIndex(int dialogueIndex)
		{
			if (m_dialogueAdvanceSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(m_dialogueAdvanceSfx);
			}
			DialogueData currentDialogue = m_cinematicData.dialogueLines[dialogueIndex];
			portraitPosition = currentDialogue.portraitSide;

			bool hasTextId;

			if (portraitPosition == LeftRight.Right)
			{
				// A dialogue key without a localization entry leaves that side's text empty and
				// logs an error.
				hasTextId = Localization.HasTextId(currentDialogue.dialogue);
				if (hasTextId)
				{
					Debug.Log(currentDialogue.dialogue);
					m_rightDialogueText.text = Localization.GetText(currentDialogue.dialogue);
				}
				else
				{
					m_rightDialogueText.text = string.Empty;
					LogIt.Error("CinematicPopup", "Missing TextId for " + currentDialogue.dialogue);
				}
				SmurfData smurfData;
				// The name shown comes from the id of the data this lookup writes out; the
				// method's return value is not checked here.
				m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out smurfData);
				
				m_rightCharacterNameText.text = Localization.GetText(smurfData.id);
			}
			else
			{
				hasTextId = Localization.HasTextId(currentDialogue.dialogue);
				if (hasTextId)
				{
					Debug.Log(currentDialogue.dialogue);
					m_leftDialogueText.text = Localization.GetText(currentDialogue.dialogue);
				}
				else
				{
					m_leftDialogueText.text = string.Empty;
					LogIt.Error("CinematicPopup", "Missing TextId for " + currentDialogue.dialogue);
				}

				SmurfData smurfData;
				m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out smurfData);

				m_leftCharacterNameText.text = Localization.GetText(smurfData.id);
			}
			UpdatePortraitImage(currentDialogue);
		}

		/// <summary>
		/// Requests a new graphic only when that side has no controller or a different npc id. The
		/// old graphic is destroyed first, and the loader hands the new one back through the side's
		/// callback. While a side's controller is still null, each line on that side requests a
		/// graphic again, even for the same npc.
		/// </summary>
		private void UpdatePortraitImage(DialogueData currentDialogue)
		{
			switch (currentDialogue.portraitSide)
			{
				case LeftRight.Left:
					if (m_leftGraphicController == null
					    || (m_leftGraphicController != null && m_leftNpcLoadedId != currentDialogue.npcId))
					{

						if (m_leftGraphicController != null)
						{
							Destroy(m_leftGraphicController.gameObject);
						    m_leftGraphicController = null;
						}
		
						m_leftNpcLoadedId = currentDialogue.npcId;
						
						SmurfData tmpSmurfData;
						if (m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out tmpSmurfData)) //invalid ids are fine e.g. CaptainSmurf while developing
						{
							m_npcGraphicLoaderLeft.GetGraphicInstance(currentDialogue.npcId, LoadedLeftCallback, leftPortrait.transform);
						}
					}
					break;
				case LeftRight.Right:
					if (m_rightGraphicController == null
					    || (m_rightGraphicController != null && m_rightNpcLoadedId != currentDialogue.npcId))
					{
						if (m_rightGraphicController != null)
						{
							Destroy(m_rightGraphicController.gameObject);
						    m_rightGraphicController = null;
						}

						m_rightNpcLoadedId = currentDialogue.npcId;
						
						SmurfData tmpSmurfData;
						if (m_smurfDb.TryGetSmurfData(currentDialogue.npcId, out tmpSmurfData)) //invalid ids are fine e.g. CaptainSmurf while developing
						{
							m_npcGraphicLoaderRight.GetGraphicInstance(currentDialogue.npcId, LoadedRightCallback, rightPortrait.transform);
						}
					}
					break;
				default:
					// Reached for any portraitSide other than Left or Right; no portrait changes
					// then.
					Debug.LogError("Wow something went really wrong. currentDialogue.portraitSide: " + currentDialogue.portraitSide);
					break;
			}
		}

		/// <summary>
		/// Stores the loaded controller so later lines can reuse it, or destroy it on a speaker
		/// change or at the end of the cinematic.
		/// </summary>
		private void LoadedLeftCallback(CollectNpcGraphicController collectNpcGraphicController)
		{
			m_leftGraphicController = collectNpcGraphicController;
		}

		private void LoadedRightCallback(CollectNpcGraphicController collectNpcGraphicController)
		{
			m_rightGraphicController = collectNpcGraphicController;
		}
	}
}
