/*
 * Runs the unlock popup for one NPC or decoration id: a bubble flies from an origin point to the
 * centre, waits for a tap, then shakes and pops. Call SetOriginPoint before the intro ends,
 * because the intro's end starts the bubble tween from that point. Call InitializePopup before the
 * popup shows, because it adds the unlock listener that OnOutroEnd removes. The steps chain
 * through DOTween completion callbacks: the fly-in enables the hand and button, the tap starts the
 * shake, and the shake's end shows the pop effect and starts InstantiateAnimRoutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio;
using QuameVio.Analytics;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using DG.Tweening;

namespace QuameVio.Lannodex
{   
    public class MivilinUnlockPopup : ClosePopup
    {
        /// <summary>
        /// Only one listener is expected. Adding a second logs an error but still subscribes it.
        /// </summary>
        public event Action<ICollectionAnimationController> NpcLoadedEvent
        {
            add
            {
                if (m_npcLoadedEvent != null)
                    LogIt.Error(this, "Adding another listener to NpcLoadedEvent");
                m_npcLoadedEvent += value;
            }

            remove
            {
                m_npcLoadedEvent -= value;
            }
        }

        private event Action<ICollectionAnimationController> m_npcLoadedEvent;

        #region Inspector variables

        [SerializeField]
        private SmurfDatabase m_mivilinDatabase;

        [SerializeField]
        private IconDatabase m_iconDatabase;

        [SerializeField]
        private RectTransform m_animParent;

        [SerializeField]
        private GameObject m_mivilinUnlockBubble;

        [SerializeField]
        private GameObject m_mivilinHandObject;

        [SerializeField]
        private Button m_unlockButton;

        [SerializeField]
        private GameObject m_mivilinUnlockTextObject;

        [SerializeField]
        private GameObject m_mivilinPopEffect;

        [SerializeField]
        private AudioClip m_unlockSfx;

        [SerializeField]
        private Text m_mivilinBubbleText;

        #endregion

        #region Private membervariables variables
        private Transform m_originPoint;


        private bool m_isMivilin;
        private bool m_isDecoration;

        private SmurfData m_mivilinData;
        private DecorationData m_decorationData;

        private string m_currentMivilinId;
        private ICollectionAnimationController m_animInstance;

        private bool m_isUnlocking = false;

        private CollectionNpcAnimationLoader animLoader;
        private CollectionNpcGraphicLoader animGraphicLoader;

        /// <summary>
        /// Warns if subscribers remain, then drops them before the base clears its own listeners.
        /// </summary>
        public override void ClearListeners()
        {
            if (m_npcLoadedEvent != null)
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            m_npcLoadedEvent = null;

            base.ClearListeners();
        }

        #endregion

        public void SetOriginPoint(Transform originPoint)
        {
            m_originPoint = originPoint;
        }

        public void InitializePopup(string mivilinId)
        {
            m_currentMivilinId = mivilinId;

            // All input is locked while the popup runs.
            InputLocker.allowedInputs = InputLocker.Inputs.NONE;

            m_mivilinUnlockBubble.SetActive(false);
            m_mivilinHandObject.SetActive(false);
            m_unlockButton.interactable = false;
            m_mivilinUnlockTextObject.SetActive(false);
            m_mivilinPopEffect.SetActive(false);

            // This listener is added on every initialization and removed only in OnOutroEnd, so
            // each initialization needs a matching outro to avoid a doubled handler.
            m_unlockButton.onClick.AddListener(HandleUnlockButtonClickEvent);
            m_isUnlocking = false;
            // The id is tried against both smurf and decoration data. For the name, smurf data is
            // used first, then decoration data, and an id found in neither passes string.Empty.
            m_isMivilin = m_mivilinDatabase.TryGetSmurfData(mivilinId, out m_mivilinData);
            m_isDecoration = m_mivilinDatabase.TryGetDecorationData(mivilinId, out m_decorationData);

            var nameLocId = m_isMivilin ? m_mivilinData.nameLocalizationId : (m_isDecoration ? m_decorationData.nameLocalizationId : string.Empty); 
            m_mivilinBubbleText.text = Localization.GetText(nameLocId);
            // Clears any animation instance left over from an earlier use of the popup.
            DestroyCurrentAnim();
        }

        protected override void OnOutroEnd()
        {
            DestroyCurrentAnim();
            m_unlockButton.onClick.RemoveListener(HandleUnlockButtonClickEvent);
            base.OnOutroEnd();
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            AnimateMivilinUnlockBubbleToCenter();
        }

        private void Awake()
        {
            animLoader = new CollectionNpcAnimationLoader(this);
            animGraphicLoader = new CollectionNpcGraphicLoader(this);
        }

        private void PlaySFX(){
            if(m_unlockSfx != null)
                AudioManager.instance.PlaySoundEffect(m_unlockSfx);
        }

        private void AnimateMivilinUnlockBubbleToCenter()
        {
            if (m_mivilinUnlockBubble == null)
            {
                LogIt.Error(this, "MivilinUnlockPopup cannot AnimateMivilinUnlockBubbleToCenter because we have a null m_mivilinUnlockBubble.");
                return;
            }

            m_mivilinUnlockBubble.SetActive(true);

            if (m_mivilinUnlockBubble.transform != null)
            {
                // The bubble starts at the origin's world position at a quarter of its scale. Over
                // one second it moves to local zero with OutQuart easing and grows to 4x. Only the
                // scale tween's completion continues the flow.
                m_mivilinUnlockBubble.transform.position = m_originPoint.transform.position;
                
                m_mivilinUnlockBubble.transform.localScale = Vector3.one * 0.25f;
                m_mivilinUnlockBubble.transform.DOLocalMove(Vector3.zero, 1f, false).SetEase(Ease.OutQuart);
                m_mivilinUnlockBubble.transform.DOScale(new Vector3(4f, 4f, 4f), 1f).OnComplete(HandleMivilinUnlockBubbleAnimComplete);
            }
        }

        private void HandleMivilinUnlockBubbleAnimComplete()
        {
            // Snaps the bubble to local zero, then reveals the hand and lets the unlock button
            // respond.
            m_mivilinUnlockBubble.transform.localPosition = Vector3.zero;
            m_mivilinHandObject.SetActive(true);
            m_unlockButton.interactable = true;
        }

        private void HandleUnlockButtonClickEvent()
        {
            LogIt.Log("Click Event Starting up");
            // Blocks repeated taps and back presses. The flag is reset only in InitializePopup.
            if (m_isUnlocking)
                return;

            PlaySFX();
            
            m_isUnlocking = true;
            // The bubble grows from 4 to 4.5 and shakes 20 degrees over one second. The shake's
            // completion, not the scale's, triggers the pop.
            m_mivilinUnlockBubble.transform.DOScale(new Vector3(4.5f, 4.5f, 4.5f), 1f);
            m_mivilinUnlockBubble.transform.DOShakeRotation(1f, 20f, 10, 10f, false).OnComplete(HandleBubbleShakeDoneEvent);
        }

        private void HandleBubbleShakeDoneEvent()
        {
            // The bubble, hand and button are hidden together so that the pop effect replaces
            // them.
            m_mivilinPopEffect.SetActive(true);

            m_mivilinUnlockBubble.SetActive(false);
            m_mivilinHandObject.SetActive(false);
            m_unlockButton.interactable = false;

            StartCoroutine(InstantiateAnimRoutine(m_currentMivilinId));
        }

        private IEnumerator InstantiateAnimRoutine(string npcId)
        {
            yield break;
        }
        
        protected override void OnBackButton()
        {
            // Back acts as the unlock tap only while the popup is fully shown and interactable; at
            // any other time it is ignored.
            if (isOn && !isTransitioningIn && !isTransitioningOut && interactable)
            {
                HandleUnlockButtonClickEvent();
            }
        }

        private void DestroyCurrentAnim()
        {
            if (m_animInstance != null)
            {
                // Destroys the whole GameObject holding the animation, then clears the reference
                // so that a second call does nothing.
                GameObject.Destroy(m_animInstance.transform.gameObject);
                m_animInstance = null;
            }
        }
    }
}
