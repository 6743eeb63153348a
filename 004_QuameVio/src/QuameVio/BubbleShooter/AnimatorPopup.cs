using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Base of the popups: isOn drives the animator's on parameter, and the popup runs its intro
    /// (after being turned on) or its outro (after being turned off) from its Update, the intro or
    /// outro ending on the following frame. After the outro the popup's object is deactivated.
    /// </summary>
    public class AnimatorPopup : MonoBehaviour, QuameVio.Popups.IPopup
    {
        public event Action<QuameVio.Popups.IPopup> IntroStartEvent;
        public event Action<QuameVio.Popups.IPopup> IntroEndEvent;
        public event Action<QuameVio.Popups.IPopup> OutroStartEvent;
        public event Action<QuameVio.Popups.IPopup> OutroEndEvent;

        [SerializeField]
        protected string isOnParameter = "IsOn";

        [SerializeField]
        private Button m_popupOkButton;
        private Action m_okPressed;

        private Animator m_animator;
        private CanvasGroup m_canvasGroup;
        private bool m_isOn;
        private bool m_interactable = true;
        private bool m_shownOn;

        protected Animator animator
        {
            get { return m_animator ? m_animator : (m_animator = GetComponent<Animator>()); }
        }

        protected CanvasGroup canvasGroup
        {
            get { return m_canvasGroup ? m_canvasGroup : (m_canvasGroup = GetComponent<CanvasGroup>()); }
        }

        public virtual bool isOn
        {
            get { return m_isOn; }
            set
            {
                m_isOn = value;
                if (m_isOn)
                {
                    Show();
                }
                // Turned off on screen before its intro began: it still plays its outro, so it hides.
                else if (!m_shownOn && gameObject.activeSelf)
                {
                    m_shownOn = true;
                }
                if (animator)
                {
                    animator.SetBool(isOnParameter, m_isOn);
                }
            }
        }

        public bool interactable
        {
            get { return canvasGroup ? canvasGroup.interactable : m_interactable; }
            set
            {
                m_interactable = value;
                if (canvasGroup)
                {
                    canvasGroup.interactable = value;
                }
            }
        }

        public bool isTransitioningIn { get; protected set; }

        public bool isTransitioningOut { get; protected set; }

        public bool gameObjectActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// Back to closed at once, with no outro.
        /// </summary>
        public virtual void ResetPopup()
        {
            m_isOn = false;
            m_shownOn = false;
            isTransitioningIn = false;
            isTransitioningOut = false;
            Hide();
        }

        /// <summary>
        /// Drops every intro and outro listener.
        /// </summary>
        public virtual void ClearListeners()
        {
            IntroStartEvent = null;
            IntroEndEvent = null;
            OutroStartEvent = null;
            OutroEndEvent = null;
        }

        public bool HasOkButton()
        {
            return m_popupOkButton != null;
        }

        /// <summary>
        /// The one handler the OK button calls; a new registration replaces the last.
        /// </summary>
        public void RegisterOkPressed(Action onOkPressed)
        {
            m_okPressed = onOkPressed;
            if (m_popupOkButton)
            {
                m_popupOkButton.onClick.RemoveListener(OnOkPressed);
                m_popupOkButton.onClick.AddListener(OnOkPressed);
            }
        }

        private void OnOkPressed()
        {
            m_okPressed?.Invoke();
        }

        protected void Show()
        {
            gameObject.SetActive(true);
        }

        protected void Hide()
        {
            gameObject.SetActive(false);
        }

        protected virtual void Update()
        {
            if (isTransitioningIn)
            {
                isTransitioningIn = false;
                OnIntroEnd();
            }
            else if (isTransitioningOut)
            {
                isTransitioningOut = false;
                OnOutroEnd();
            }
            else if (isOn != m_shownOn)
            {
                m_shownOn = isOn;
                if (m_shownOn)
                {
                    isTransitioningIn = true;
                    OnIntroStart();
                }
                else
                {
                    isTransitioningOut = true;
                    OnOutroStart();
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackButton();
            }
        }

        /// <summary>
        /// The device's back button (Escape); popups that close on it override this.
        /// </summary>
        protected virtual void OnBackButton()
        {
        }

        protected virtual void OnIntroStart()
        {
            DispatchIntroStartEvent();
        }

        protected virtual void OnIntroEnd()
        {
            DispatchIntroEndEvent();
        }

        protected virtual void OnOutroStart()
        {
            DispatchOutroStartEvent();
        }

        protected virtual void OnOutroEnd()
        {
            DispatchOutroEndEvent();
            if (!isOn)
            {
                Hide();
            }
        }

        protected void DispatchIntroStartEvent()
        {
            IntroStartEvent?.Invoke(this);
        }

        protected void DispatchIntroEndEvent()
        {
            IntroEndEvent?.Invoke(this);
        }

        protected void DispatchOutroStartEvent()
        {
            OutroStartEvent?.Invoke(this);
        }

        protected void DispatchOutroEndEvent()
        {
            OutroEndEvent?.Invoke(this);
        }
    }
}
