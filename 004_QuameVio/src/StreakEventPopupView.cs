/*
 * Displays a streak popup with a progress meter, crown highlights, booster reward images, a
 * countdown and an action button. Assigning ViewModel runs RefreshView, which sets the meter to
 * the progress the user last viewed and starts the countdown. Turning isOn on shows the popup, and
 * on a first-time view spawns the Spine character once with its intro sound. When the intro
 * animation ends, the meter animates up to the current progress, the matching crown is lit, and
 * the current progress is stored as viewed. FixedUpdate drives the countdown, and on expiry the
 * button is disabled only when the popup came from the collection scene.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using QuameVio.BubbleShooter;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class StreakEventPopupView : ClosePopup, IView<IStreakEventPopupViewModel>
{
    [SerializeField] private Button m_bottomButton;
    [SerializeField] private Text m_bottomButtonText;    
    [SerializeField] private Text m_timerText;
    [SerializeField] private Image m_fillMeterImage;
    [SerializeField] private SkeletonDataAsset m_kingBrainySkeletonData;
    [SerializeField] private Transform m_kingBrainyParent;
    [SerializeField] private Animator m_streakFillingAnimator;
    [SerializeField] private AudioClip m_streakMeterFillingSfx;
    [SerializeField] private AudioClip m_streakMeterFilledSfx;
    [SerializeField] private AudioClip m_streakEventIntroSfx;
    
    // Specifically for Booster reward visualization
    [SerializeField] private Image[] m_firstBoosterImages;
    [SerializeField] private Image[] m_secondBoosterImages;
    [SerializeField] private Image[] m_thirdBoosterImages;
    
    [SerializeField] private GameObject[] m_crownHighlights;
    
    /// <summary>
    /// Set by RefreshView and cleared once time runs out; FixedUpdate does nothing while false.
    /// </summary>
    private bool m_runTimer;

    /// <summary>
    /// Ensures the character is spawned at most once per instance of this view.
    /// </summary>
    private bool m_kingBrainyInstanceCreated;

    private IStreakEventPopupViewModel m_viewModel;

    /// <summary>
    /// The setter redraws immediately, so every assignment resets the button, the meter and the
    /// timer.
    /// </summary>
    public IStreakEventPopupViewModel ViewModel
    {
        private get { return m_viewModel; }
        set
        {
            m_viewModel = value;
            RefreshView();
        }
    }
    
    private bool m_isOn;
    public override bool isOn
    {
        get { return m_isOn; }
        set
        {
            m_isOn = value;
            if (m_isOn)
            {
                Show();
            }
            
            animator.SetBool(isOnParameter, m_isOn);
            
            if (ViewModel != null)
            {
                if (ViewModel.IsFirstTime && !m_kingBrainyInstanceCreated)
                {
                    m_kingBrainyInstanceCreated = true;
                    var spineAsset = SkeletonGraphic.NewSkeletonGraphicGameObject(m_kingBrainySkeletonData, m_kingBrainyParent);
                    if (spineAsset != null)
                    {
                        spineAsset.AnimationState.SetAnimation(0, "CrownToss", false);
                    }

                    // The FirstTime animator flag stays true until OnOutroStart clears it.
                    animator.SetBool("FirstTime", true);

                    if (m_streakEventIntroSfx)
                    {
                        AudioManager.instance.PlaySoundEffect(m_streakEventIntroSfx);
                    }
                }
            }
        }
    }

    protected override void OnOutroStart()
    {
        base.OnOutroStart();
        animator.SetBool("FirstTime", false);
    }

    protected override void OnIntroEnd()
    {
        base.OnIntroEnd();
        // The float cast avoids integer division: progress 2 of 3 gives 0.667 rather than 0.
        var fillValue = ((float) ViewModel.CurrentStreakProgress / ViewModel.MaxStreakCount);
        // The meter animates only when progress has grown past what is shown; otherwise the crowns
        // are set immediately.
        if (fillValue > m_fillMeterImage.fillAmount)
        {
            m_streakFillingAnimator.SetBool("Filling", true);
            m_streakFillingAnimator.SetFloat("FillAmount", fillValue);
            
            if (m_streakMeterFillingSfx)
            {
                AudioManager.instance.PlaySoundEffect(m_streakMeterFillingSfx);
            }

            // Tweens the fill over one second and feeds the live value to the animator each
            // update, so the filling animation follows the meter.
            m_fillMeterImage.DOFillAmount(fillValue, 1f).SetEase(Ease.InOutCubic).OnUpdate(() =>
            {
                m_streakFillingAnimator.SetFloat("FillAmount", m_fillMeterImage.fillAmount);
            }).OnComplete(() =>
            {
                m_streakFillingAnimator.SetBool("Filling", false);
                
                if (m_streakMeterFilledSfx)
                {
                    AudioManager.instance.PlaySoundEffect(m_streakMeterFilledSfx);
                }

                for (int i = 0; i < m_crownHighlights.Length; i++)
                {
                    // Crown i lights when i + 1 equals the progress, and the third crown stays lit
                    // at progress 3 or more; for example, progress 5 lights only index 2.
                    m_crownHighlights[i].SetActive(i+1 == ViewModel.CurrentStreakProgress || (i + 1 == 3 && ViewModel.CurrentStreakProgress >= 3));    
                }
            });
        }
        else
        {
            for (int i = 0; i < m_crownHighlights.Length; i++)
            {
                m_crownHighlights[i].SetActive(i+1 == ViewModel.CurrentStreakProgress || (i + 1 == 3 && ViewModel.CurrentStreakProgress >= 3));    
            }
        }
        
        // Runs immediately rather than in OnComplete, so the progress counts as viewed even if the
        // tween is interrupted.
        ViewModel.UpdateUserViewedProgress(ViewModel.CurrentStreakProgress);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        if (m_bottomButton)
        {
            m_bottomButton.onClick.AddListener(BottomButtonClickEvent);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        if (m_bottomButton)
        {
            m_bottomButton.onClick.RemoveListener(BottomButtonClickEvent);
        }
    }

    // Time Remaining Counter
    private void FixedUpdate()
    {
        // Runs at the fixed timestep, reading the time text and the remaining time from the view
        // model on each step.
        if (!m_runTimer)
            return;
	    
        if (m_timerText)
        {
	        m_timerText.text = ViewModel.TimeRemainingText;
            if (ViewModel.TimeRemaining <= TimeSpan.Zero)
            {
                m_runTimer = false;
                // m_runTimer is cleared first, so the timeout is handled once per refresh.
                HandleTimeOut();
            }
		        
        }
    }

    // We handle the case for time out here
    private void HandleTimeOut()
    {
        // Outside the collection scene, the button stays usable after time runs out.
        if (m_bottomButton && ViewModel.IsLoadedFromCollectionScene)
        {
            m_bottomButton.interactable = false;    
        }
    }

    private void BottomButtonClickEvent()
    {
        ViewModel.HandleBottomButtonClick();
    }

    private void RefreshView()
    {
        if (m_bottomButton)
        {
            // RefreshView re-enables the button; a later timeout may disable it again.
            m_bottomButton.interactable = true; // will be overwritten whenever time is up
        }
        
        // Show BottomButton Text Here
        if (m_bottomButtonText)
        {
            m_bottomButtonText.text = ViewModel.BottomButtonText;
        }

        // Starts from the last viewed progress, so OnIntroEnd can animate the gain.
        m_fillMeterImage.fillAmount = ((float) ViewModel.UserViewedProgress / ViewModel.MaxStreakCount);
	    
        // Show Timer Here
        m_runTimer = true;
        
        var firstBoosterSprite = ViewModel.FirstBoosterSprite;
        // A null sprite leaves that group's images unchanged.
        if (firstBoosterSprite != null)
        {
            for (int i = 0; i < m_firstBoosterImages.Length; i++)
            {
                m_firstBoosterImages[i].sprite = firstBoosterSprite;    
            }
        }

        var secondBoosterSprite = ViewModel.SecondBoosterSprite;
        if (secondBoosterSprite != null)
        {
            for (int i = 0; i < m_secondBoosterImages.Length; i++)
            {
                m_secondBoosterImages[i].sprite = secondBoosterSprite;    
            }
        }

        var thirdBoosterSprite = ViewModel.ThirdBoosterSprite;
        if (thirdBoosterSprite != null)
        {
            for (int i = 0; i < m_thirdBoosterImages.Length; i++)
            {
                m_thirdBoosterImages[i].sprite = thirdBoosterSprite;
            }
        }
    }
}
