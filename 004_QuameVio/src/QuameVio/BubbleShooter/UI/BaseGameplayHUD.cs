using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.UI
{
	/// <summary>
	/// Base of the in-level HUD. Init binds it to a bubble shooter and sets it up; isOn drives its
	/// animator's on parameter, it takes clicks while interactable, and its pause button raises
	/// PauseClicked.
	/// </summary>
	public abstract class BaseGameplayHUD : MonoBehaviour
	{
		[SerializeField]
		private Button m_pauseButton;

		[SerializeField]
		private CanvasGroup m_canvasGroup;

		[SerializeField]
		private string m_isOnParameter = "IsOn";

		private bool m_isOn;
		private bool m_interactable = true;

		public event Action PauseClicked;

		public BubbleShooter bubbleShooter { get; private set; }

		public Button pauseButton { get { return m_pauseButton; } }

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				m_isOn = value;
				Animator animator = GetComponent<Animator>();
				if (animator != null)
				{
					animator.SetBool(m_isOnParameter, value);
				}
			}
		}

		public bool interactable
		{
			get { return m_interactable; }
			set
			{
				m_interactable = value;
				if (m_canvasGroup != null)
				{
					m_canvasGroup.interactable = value;
				}
			}
		}

		public virtual void Init(BubbleShooter bubbleShooter)
		{
			if (this.bubbleShooter != null)
			{
				UnBind();
			}

			this.bubbleShooter = bubbleShooter;
			Bind();
			Setup();
		}

		protected virtual void Bind()
		{
			m_pauseButton.onClick.AddListener(HandlePauseClicked);
		}

		protected virtual void UnBind()
		{
			m_pauseButton.onClick.RemoveListener(HandlePauseClicked);
		}

		protected virtual void Setup()
		{
			m_pauseButton.gameObject.SetActive(true);
		}

		protected virtual void OnDestroy()
		{
			if (bubbleShooter != null)
			{
				UnBind();
			}
		}

		private void HandlePauseClicked()
		{
			if (interactable && PauseClicked != null)
			{
				PauseClicked();
			}
		}
	}
}
