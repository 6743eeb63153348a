using System;
using System.Collections;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Runs the game the gameplay state machine ran: fill the queue, intro, then turns. A turn
	/// starts, waits for a shot and for the board to settle, and ends; after it the level is won or
	/// lost, and a loss waits for a second chance before the turns go on. The machine's own actions
	/// run in states of the PlayMakerFSM on this object (RunState).
	/// </summary>
	public abstract class PlaymakerBubbleShooter : BubbleShooter
	{
		private IBubble m_thrownBubble;
		private bool m_turnStarted;
		private bool m_turnEnded;
		private bool m_secondChanceGiven;
		private PlayMakerFSM m_fsm;
		private Coroutine m_gameRoutine;

		public override void StartGame()
		{
			if (m_gameRoutine != null)
			{
				StopCoroutine(m_gameRoutine);
			}
			m_gameRoutine = StartCoroutine(GameRoutine());
		}

		protected override void Bind()
		{
			base.Bind();
			BubbleLauncher.BubbleThrownEvent += OnBubbleThrown;
			TurnStartEvent += OnTurnStarted;
			TurnEndEvent += OnTurnEnded;
			SecondChanceEvent += OnSecondChance;
		}

		protected override void UnBind()
		{
			if (BubbleLauncher)
			{
				BubbleLauncher.BubbleThrownEvent -= OnBubbleThrown;
			}
			TurnStartEvent -= OnTurnStarted;
			TurnEndEvent -= OnTurnEnded;
			SecondChanceEvent -= OnSecondChance;
			base.UnBind();
		}

		/// <summary>
		/// Runs after Intro, before the first turn.
		/// </summary>
		protected virtual IEnumerator IntroSequence()
		{
			yield break;
		}

		/// <summary>
		/// Enters a state of the gameplay state machine made of these actions and waits until every
		/// one of them has finished.
		/// </summary>
		protected IEnumerator RunState(params FsmStateAction[] actions)
		{
			if (m_fsm == null)
			{
				m_fsm = GetComponent<PlayMakerFSM>() ?? gameObject.AddComponent<PlayMakerFSM>();
			}
			m_fsm.Fsm.EnterState(actions);
			yield return new WaitUntil(() => Array.TrueForAll(actions, action => action.Finished));
		}

		private IEnumerator GameRoutine()
		{
			InputEnabled = false;
			while (BubbleQueue.bubbles.Length < BubbleQueue.size && BubbleQueue.bubbles.Length < BubbleQueue.bubbleCount && BubbleQueue.GenerateNextBubble())
			{
			}
			BubbleQueue.Reposition();

			Intro();
			yield return StartCoroutine(IntroSequence());

			while (true)
			{
				m_turnStarted = false;
				StartTurn();
				yield return new WaitUntil(() => m_turnStarted);

				m_thrownBubble = null;
				InputEnabled = true;
				yield return new WaitUntil(() => m_thrownBubble != null);
				InputEnabled = false;
				// The shot is over once the bubble is on the board, popped or dropped; it is let go
				// then, since the pool may hand the same bubble out again.
				yield return new WaitUntil(() => m_thrownBubble.isOnBoard || m_thrownBubble.isPopped || m_thrownBubble.isDropped);
				m_thrownBubble = null;
				yield return new WaitWhile(IsBoardBusy);

				m_turnEnded = false;
				EndTurn();
				yield return new WaitUntil(() => m_turnEnded);
				yield return new WaitWhile(IsBoardBusy);

				if (IsGameWon())
				{
					Win();
					FireworkLauncher.Launch();
					yield break;
				}

				if (IsGameLost())
				{
					m_secondChanceGiven = false;
					Lose();
					yield return new WaitUntil(() => m_secondChanceGiven);
				}
			}
		}

		/// <summary>
		/// Busy while bubbles wait to pop, fall or jiggle, the queue moves or a bubble holds a turn
		/// lock on the board.
		/// </summary>
		private bool IsBoardBusy()
		{
			if (BubblesAreDropping || CurrentlyJiggling || BubbleQueue.isAnimating)
			{
				return true;
			}

			foreach (IBubble bubble in Board.cells)
			{
				if (bubble != null && bubble.isScheduledToPop)
				{
					return true;
				}
			}

			SmurfBoard smurfBoard = Board as SmurfBoard;
			return smurfBoard != null && smurfBoard.TurnLocks != null && smurfBoard.TurnLocks.Count > 0;
		}

		private void OnBubbleThrown(IBubble bubble)
		{
			m_thrownBubble = bubble;
		}

		private void OnTurnStarted()
		{
			m_turnStarted = true;
		}

		private void OnTurnEnded()
		{
			m_turnEnded = true;
		}

		private void OnSecondChance()
		{
			m_secondChanceGiven = true;
		}
	}
}
