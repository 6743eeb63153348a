/*
 * Shows one NPC reward together with an optional coin amount and one booster amount. Callers set
 * rewards first, because OnIntroStart reads them to fill the coin and booster slots and resets the
 * tappable reward icon. A tap disables the button and shakes the icon for one second. When the
 * shake completes, the icon is hidden and PlaySequence loads and attaches the NPC model, plays the
 * unlock sound and reward animation, then raises DoneEvent after the clip's length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

// This is a redux of the Chest popup because there's some changes
// to the chest reward flow.
public class    SmurfRewardSequencePopup    : AnimatorPopup
{
    [SerializeField]
    private Button  m_openChestButton;

    #region Coin rewards
    [SerializeField]
    private Image   m_rewardIcon;
    #endregion

    [SerializeField]
    private GameObject  m_boosterParent;

    [SerializeField]
    private Image   m_boosterIcon;

    [SerializeField]
    private Text    m_boosterAmountText;

    [SerializeField]
    private GameObject  m_coinParent;

    [SerializeField]
    private Image   m_coinIcon;

    [SerializeField]
    private Text    m_coinAmountText;

    [SerializeField]
    private ParticleSystem  m_burstEffect;

    [SerializeField]
    private Transform   m_npcAttachPoint;

    [SerializeField]
    private Text    m_npcNameText;

    [SerializeField]
    private SmurfDatabase   m_smurfDatabase;

    [SerializeField]
    private IconDatabase    m_iconDatabase;

    [SerializeField]
    private BoosterDatabase m_boosterDatabase;

    [SerializeField]
    private Animator    m_rewardsAnimator;

    [SerializeField]
    private AnimationClip   m_rewardsAnimationClip;

    [SerializeField]
    private GameObject  m_handParent;

    [SerializeField]
    private AudioClip   m_sfxSmurfUnlock;

    /// <summary>
    /// Holds a single NPC id; SetNpcReward replaces it, and PlaySequence looks it up without a null
    /// check.
    /// </summary>
    private string                          m_npcRewardId;
    private Dictionary<BoosterType, int>    m_rewardTable = new Dictionary<BoosterType, int>(10);


    // MARK: - Public delegate events

    public event Action DoneEvent;

    // MARK: - Public properties
    public CollectNpcAnimController npcAnimationController { get; private set; }
    // MARK: - Public functions

    public void ClearRewards()
    {
        m_npcRewardId = null;
        m_rewardTable.Clear();
    }

    /// <summary>
    /// Store the amount of boosters the user will get.  The sequence will
    /// add the boosters and show them to the user.
    /// </summary>
    /// <param name="boosterType"></param>
    /// <param name="quantity"></param>
    public void SetBoosterReward(BoosterType boosterType, int quantity)
    {
        if (quantity <= 0 || boosterType == BoosterType.None)
        {
            return;
        }

        if (m_rewardTable.ContainsKey(boosterType))
        {
            m_rewardTable[boosterType]  = quantity;
            return;
        }

        m_rewardTable.Add(boosterType, quantity);
    }

    /// <summary>
    /// Store the Npc the user will retrieve. The sequence shows the Npc
    /// to the user.
    /// </summary>
    /// <param name="npcId"></param>
    public void SetNpcReward(string npcId)
    {
        // Unlike the booster setter, this stores the id as given, including null, replacing any
        // earlier one.
        m_npcRewardId = npcId;
    }

    // MARK: - Unity
    protected void OnEnable()
    {
        if (m_openChestButton)
        {
            m_openChestButton.onClick.AddListener(OnTap);
        }
    }

    protected void OnDisable()
    {
        if (m_openChestButton)
        {
            m_openChestButton.onClick.RemoveListener(OnTap);
        }
    }
    
    // MARK: - Protected methods

    protected override void OnIntroStart()
    {
        base.OnIntroStart();

        // Reset UI.
        m_openChestButton.interactable  = true;

        // Resetting the icon's position, rotation and scale undoes the shake and enlargement from
        // a previous showing before it pops in again.
        m_rewardIcon.gameObject.SetActive(true);
        m_handParent.SetActive(true);

        m_rewardIcon.sprite = MissionService.Instance.GetMissionRewardIcon();

        m_rewardIcon.transform.localPosition    = Vector3.zero;
        m_rewardIcon.transform.localRotation    = Quaternion.identity;
        m_rewardIcon.transform.localScale       = Vector3.zero;

        // The icon grows from zero to full size in a quarter second, with the OutBack ease
        // overshooting slightly before settling.
        m_rewardIcon.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);

        m_rewardsAnimator.SetTrigger("Reset");

        bool    coin;
        bool    booster;

        // Update the rewards UI.
        coin        = false;
        booster     = false;

        // Coins fill the coin slot and NPC unlocks are skipped. Every other booster writes the
        // single booster slot, so with several such types only the last one in the dictionary's
        // enumeration is shown.
        foreach (KeyValuePair<BoosterType, int> item in m_rewardTable)
        {
            BoosterType boosterType;
            int quantity;

            boosterType = item.Key;
            quantity    = item.Value;

            if (boosterType == BoosterType.CoinsSingle)
            {
                coin            = true;
                m_coinIcon.sprite       = m_iconDatabase.GetIcon(boosterType.ToString());
                m_coinAmountText.text   = "x" + Localization.ConvertInt(quantity);

                continue;
            }

            if (boosterType == BoosterType.NPCUnlock)
            {
                continue;
            }

            booster     = true;
            m_boosterIcon.sprite    = m_iconDatabase.GetIcon(boosterType.ToString());
            m_boosterAmountText.text    = "x" + Localization.ConvertInt(quantity);
        }

        // A slot whose kind is absent from the table is hidden, so an empty table shows neither
        // slot.
        m_coinParent.SetActive(coin);
        m_boosterParent.SetActive(booster);
    }

    protected override void OnOutroStart()
    {
        base.OnOutroStart();

        QuestEventBus.Publish(
            QuestEvent.Type.TAP_TO_CONTINUE_POPUP_COMPLETED,
            1,
            null
        );
    }
    // MARK: - Private functions

    void DispatchDoneEvent()
    {
        if (DoneEvent != null)
        {
            DoneEvent();
        }
    }

    private void OnTap()
    {
        // Disabling the button first stops more taps from restarting the shake or starting a
        // second sequence.
        m_openChestButton.interactable  = false;

        m_handParent.SetActive(false);

        m_rewardIcon.transform.DOScale(new Vector3(1.125f, 1.125f, 1.125f), 1f);

        // The shake lasts one second, running at the same time as the one-second scale to 1.125;
        // only the shake's completion moves the flow on to the reveal.
        m_rewardIcon.transform.DOShakeRotation(1, 20, 10, 10).OnComplete(HandleBubbleShakeDoneEvent);
    }

    private void HandleBubbleShakeDoneEvent()
    {
        m_rewardIcon.gameObject.SetActive(false);

        StartCoroutine(PlaySequence());
    }

    private IEnumerator PlaySequence()
    {
        m_burstEffect.Play(true);

        BasePlaceableData   npcData;

        m_smurfDatabase.TryGetBasePlaceableData(m_npcRewardId, out npcData);

        m_npcNameText.text  = Localization.GetText(npcData.nameLocalizationId);

        if (npcAnimationController != null)
        {
            Destroy(npcAnimationController.gameObject);
        }

        CollectionNpcAnimationLoader    animLoader = new CollectionNpcAnimationLoader(this);
        AnimationResourceRequest    request = animLoader.GetAnimInstanceAsync(m_npcRewardId, npcData.modelData);
        yield return request;
        npcAnimationController = request.anim;

        // The previous model, if any, is destroyed before a new one is loaded.
        npcAnimationController.transform.SetParent(m_npcAttachPoint);
        npcAnimationController.transform.localPosition  = Vector3.zero;
        npcAnimationController.transform.localScale     = Vector3.one;

        npcAnimationController.gameObject.SetLayerForChildren(gameObject.layer);

        npcAnimationController.SetSortingLayer("Foreground");
        npcAnimationController.SetSortingOrder(10);

        AudioManager.instance.PlaySoundEffect(m_sfxSmurfUnlock);

        // DoneEvent waits for the full length of the serialized clip, so that clip must match the
        // length of the animator's Play state.
        m_rewardsAnimator.SetTrigger("Play");

        yield return new WaitForSeconds(m_rewardsAnimationClip.length);

        DispatchDoneEvent();
    }
}
