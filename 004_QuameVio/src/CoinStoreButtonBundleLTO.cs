/*
 * Adds a countdown label to a V2 bundle button. OnEnable starts the Tick coroutine, which waits
 * one second, refreshes the label, and either starts itself again or, once the offer's end time
 * has passed, asks the owner to refresh its contents. SetData caches the localized prefix and
 * moves the label beside the banner when a sale banner is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

public class CoinStoreButtonBundleLTO : CoinStoreButtonBundleV2
{
    [SerializeField, Header("Limited Time Offer")]
    private Text m_ltoLabel;

    [SerializeField]
    private RectTransform m_bannerAnchor;

    [SerializeField]
    private string m_timerTextKey;

    private string m_labelPrefix;
    private DateTimeOffset m_timer;

    public override void OnEnable()
    {
        base.OnEnable();
        StopCoroutine(Tick());
        StartCoroutine(Tick());
    }

    public override void OnDisable()
    {
        base.OnDisable();
        StopCoroutine(Tick());
    }

    public override void SetData(StoreItemData storeItemData)
    {
        base.SetData(storeItemData);
        
        // The prefix is looked up once per SetData, so each one-second UpdateLabel only formats
        // the remaining time.
        this.m_labelPrefix = Localization.GetText(this.m_timerTextKey);

        if (!string.IsNullOrEmpty(storeItemData.saleBanner) && m_bannerAnchor != null)
        {
            // The label's parent, not the label itself, is moved onto the banner anchor's
            // position.
            RectTransform textRectTransform = this.m_ltoLabel.transform.parent as RectTransform;
            textRectTransform.anchoredPosition = m_bannerAnchor.anchoredPosition;
        }

        UpdateLabel();
    }

    private void UpdateLabel()
    {
        TimeSpan span = storeItemData.limitedTimeOfferEndTime - DateTimeOffset.UtcNow;
        // Days are folded into the hours field. Remaining time of 1 day, 2 h, 5 min and 9 s
        // renders as "26:05:09".
        string label = string.Format("{0:00}:{1:00}:{2:00}", span.Hours + (span.Days * 24), span.Minutes, span.Seconds);
        m_ltoLabel.text = m_labelPrefix + " " + label;
    }

    private void BroadcastEnd()
    { 
        if (owner != null)
        {
            owner.RefreshContents();
        }
    }

    IEnumerator Tick()
    {
        yield return new WaitForSeconds(1f);
        UpdateLabel();

        if (DateTimeOffset.UtcNow >= storeItemData.limitedTimeOfferEndTime)
        {
            // Once the end time is reached, Tick does not start itself again, so the label stops
            // updating.
            BroadcastEnd();
        }
        else
        {
            StartCoroutine(Tick());
        }
    }
}
