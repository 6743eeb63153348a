using System;
using System.Collections;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Shooter for boss levels. The boss's life is a fraction from 1 down to 0: each freeze ball
	/// that reaches the boss takes 1 / FreezeBallsRequired of it, and the level is won at 0. The
	/// boss states run at the intro (load, intro, freeze ball cast), at the start of the turn after
	/// one whose dropped freeze balls cost the boss life (counter attacks) and at the win (death).
	/// </summary>
	public class BossBubbleShooter : SmurfsBubbleShooter
	{
		public event Action<float> BossLifeChanged;
		public event Action BossCounterActivated;

		public float bossLife { get; private set; } = 1f;

		/// <summary>
		/// The life at which counter attacks were last checked.
		/// </summary>
		public float countersRunUpToBossHealth { get; set; } = 1f;

		public BossAnimationLoader bossAnimationLoader { get; set; }

		public BossAnimationController BossAnimController
		{
			get { return bossAnimationLoader != null ? bossAnimationLoader.bossAnim : null; }
		}

		public BubbleDatabase bubblesDatabase { get { return BubbleDatabase; } }

		public override void Load(ILevelData levelData, int levelIndex, bool testing)
		{
			bossLife = 1f;
			countersRunUpToBossHealth = 1f;
			base.Load(levelData, levelIndex, testing);
		}

		protected override IEnumerator IntroSequence()
		{
			yield return StartCoroutine(base.IntroSequence());
			yield return StartCoroutine(RunState(new BubbleShooterBossInstantiateAnim()));
			yield return StartCoroutine(RunState(new BubbleShooterBossIntroAnim()));
			yield return StartCoroutine(RunState(new BubbleShooterBossOnSegmentLoaded()));
		}

		protected override IEnumerator StartTurnSequence()
		{
			yield return StartCoroutine(base.StartTurnSequence());
			if (bossLife < countersRunUpToBossHealth && bossLife > 0f)
			{
				yield return StartCoroutine(RunState(new BubbleShooterBossOnHealthLoss()));
			}
		}

		protected override IEnumerator WinSequence()
		{
			yield return StartCoroutine(RunState(new BubbleShooterBossDeathAnim()));
			yield return StartCoroutine(base.WinSequence());
		}

		public void RaiseBossCounterEvent()
		{
			if (BossCounterActivated != null)
			{
				BossCounterActivated();
			}
		}

		public override bool IsGameWon()
		{
			return bossLife <= 0f || base.IsGameWon();
		}

		protected override void OnBubbleAddedOnBoard(IBubble bubble)
		{
			base.OnBubbleAddedOnBoard(bubble);
			var freezeBall = bubble as FreezeBallBubble;
			if (freezeBall != null && !freezeBall.IsRegistered)
			{
				freezeBall.IsRegistered = true;
				freezeBall.ReachedDestinationEvent += OnFreezeBallReachedBoss;
			}
		}

		private void OnFreezeBallReachedBoss(IBubble bubble)
		{
			var freezeBall = (FreezeBallBubble)bubble;
			freezeBall.ReachedDestinationEvent -= OnFreezeBallReachedBoss;
			freezeBall.IsRegistered = false;

			int freezeBallsRequired = Math.Max(1, (int)levelData.SmurfsData.FreezeBallsRequired);
			bossLife = Math.Max(0f, bossLife - 1f / freezeBallsRequired);
			if (BossLifeChanged != null)
			{
				BossLifeChanged(bossLife);
			}
		}
	}
}
