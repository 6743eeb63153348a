using System;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.UI;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// One level being played: makes the bubble shooter and the HUD, starts the game, pauses from the
	/// HUD's pause button and answers the game's end with Win or Lose.
	/// </summary>
	public class Game : MonoBehaviour
	{
		[SerializeField]
		private QuameVio.BubbleShooter.BubbleShooter m_bubbleShooterPrefab;

		[SerializeField]
		private string m_worldMapSceneName = "WorldMap";

		public event Action<QuameVio.BubbleShooter.BubbleShooter> BubbleShooterInstantiated;

		public LannodexGameplayHud hud { get; private set; }

		protected QuameVio.BubbleShooter.BubbleShooter bubbleShooter { get; set; }

		protected QuameVio.BubbleShooter.BubbleShooter bubbleShooterPrefab { get { return m_bubbleShooterPrefab; } }

		protected BaseGameplayHUD gameplayHud { get; set; }

		protected IPopupService popupService { get; private set; }

		/// <summary>
		/// The popup service and HUD are stored before Init(lData) runs, because InitializeHUD and
		/// StartGame read hud.
		/// </summary>
		public void Init(ILevelData lData, IPopupService popupService, LannodexGameplayHud hud)
		{
			this.popupService = popupService;
			this.hud = hud;
			Init(lData);
		}

		public virtual void Init(ILevelData lData)
		{
			bubbleShooter = InitializeBubbleShooter(lData);
			gameplayHud = InitializeHUD();
			Bind();
			StartGame();
		}

		protected virtual QuameVio.BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)
		{
			QuameVio.BubbleShooter.BubbleShooter newBubbleShooter = Instantiate(bubbleShooterPrefab);
			// Listeners hear of the new shooter before its Init and Load run.
			AnnounceBubbleShooterInstantiated(newBubbleShooter);
			newBubbleShooter.Init();
			newBubbleShooter.Load(lData, 0);
			return newBubbleShooter;
		}

		protected virtual BaseGameplayHUD InitializeHUD()
		{
			// hud is set only by the three-argument Init. With the one-argument Init this returns
			// null and no pause binding is made.
			if (hud != null)
			{
				hud.Init(bubbleShooter);
			}
			return hud;
		}

		protected void AnnounceBubbleShooterInstantiated(QuameVio.BubbleShooter.BubbleShooter newBubbleShooter)
		{
			if (BubbleShooterInstantiated != null)
			{
				BubbleShooterInstantiated(newBubbleShooter);
			}
		}

		protected void StartGame()
		{
			if (hud != null)
			{
				hud.Begin();
			}
			bubbleShooter.StartGame();
		}

		protected virtual void Bind()
		{
			// Removing before adding keeps a single subscription if Init runs more than once.
			bubbleShooter.GameOverEvent -= OnGameOver;
			bubbleShooter.GameOverEvent += OnGameOver;
			if (gameplayHud != null)
			{
				gameplayHud.PauseClicked -= Pause;
				gameplayHud.PauseClicked += Pause;
			}
		}

		protected virtual void Unbind()
		{
			// The truth test also skips objects Unity has already destroyed, since either may go
			// before this one.
			if (bubbleShooter)
			{
				bubbleShooter.GameOverEvent -= OnGameOver;
			}
			if (gameplayHud)
			{
				gameplayHud.PauseClicked -= Pause;
			}
		}

		private void OnGameOver(bool won)
		{
			if (won)
			{
				Win();
			}
			else
			{
				Lose();
			}
		}

		/// <summary>
		/// Win and Lose both return to the world map unless overridden.
		/// </summary>
		protected virtual void Win()
		{
			GoToWorldMap();
		}

		protected virtual void Lose()
		{
			GoToWorldMap();
		}

		protected virtual void Pause()
		{
			bubbleShooter.Pause();
		}

		/// <summary>
		/// Plays the level again by reloading its scene.
		/// </summary>
		protected virtual void Replay()
		{
			LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
		}

		protected virtual void GoToWorldMap()
		{
			LoadingScreen.LoadLevel(m_worldMapSceneName);
		}

		protected virtual void Update()
		{
		}

		protected virtual void OnDestroy()
		{
			Unbind();
		}
	}
}
