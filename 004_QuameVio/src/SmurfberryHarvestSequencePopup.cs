/*
 * Plays a berry-harvest sequence that waits for one tap. The button starts disabled and is enabled
 * when the intro ends. If the smurfberry FTUE flag in the save data is false, a hand hint is also
 * shown at that point. A tap hides the hint, disables the button, sets the animator's Harvest bool
 * and plays the sound effect. After the pick clip's length has passed, DoneAction is raised. This
 * class reads the FTUE flag but never sets it.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Audio;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class SmurfberryHarvestSequencePopup : AnimatorPopup 
{
    public event Action DoneAction;

    [SerializeField]
    private Button m_harvestButton = null;
    [SerializeField]
    private Animator m_berryBustAnimator = null;
    [SerializeField]
    private AnimationClip m_berryPickAnimation = null;
    [SerializeField]
    private AudioClip m_berryHarvestSFX = null;
    [SerializeField]
    private GameObject m_handContainer = null;

    private SmurfsSaveService m_saveService = null;

    private void Awake()
    {
        m_saveService = SmurfsSaveService.Instance;
    }

    private void Start()
    {
        // Keeps taps ignored until OnIntroEnd enables the button.
        m_harvestButton.enabled = false;
    }

    private void OnDestroy()
    {
        m_saveService = null;
    }

    /// <summary>
    /// The hint starts hidden on each enable, and the tap listener is bound only while the popup is
    /// enabled.
    /// </summary>
    private void OnEnable()
    {
        m_handContainer.SetActive(false);
        m_harvestButton.onClick.AddListener(OnTap);
    }

    private void OnDisable()
    {
        m_harvestButton.onClick.RemoveListener(OnTap);
    }

    protected override void OnIntroEnd()
    {
        if (!m_saveService.playerData.smurfberryFTUEShown)
        {
            m_handContainer.SetActive(true);
        }
        StartInteraction();
        base.OnIntroEnd();
    }

    private FtueSmurfberryHarvestAnimatorPopup m_ftuePopup = null;

    private void StartInteraction()
    {
        m_harvestButton.enabled = true;
    }

    private void OnTap()
    {
        m_handContainer.SetActive(false);
        // Disabling the button blocks a second tap while the harvest animation plays.
        m_harvestButton.enabled = false;
        m_berryBustAnimator.SetBool("Harvest", true);
        AudioManager.instance.PlaySoundEffect(m_berryHarvestSFX);
        StartCoroutine(WaitForAnimatorEnd());
    }

    private IEnumerator WaitForAnimatorEnd()
    {
        // Uses the clip's length as the wait, measured in scaled time, rather than reading the
        // animator's state.
        yield return new WaitForSeconds(m_berryPickAnimation.length);
        OnHarvestDone();
    }

    private void OnHarvestDone()
    {
        if (DoneAction != null)
        {
            DoneAction();
        }
    }
}
