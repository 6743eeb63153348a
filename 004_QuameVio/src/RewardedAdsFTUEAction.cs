/*
 * Runs a one-time dialogue introducing rewarded ads and then plays the tutorial ad. It skips and
 * finishes when the tutorial was already shown, when the highest completed level index is below
 * 25, when the collection-coins ad placement is not ready, or when the FSM has no true "NoFTUE"
 * bool. Otherwise it finishes only after the video-finished event arrives.
 */
using System.Collections;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using UnityEngine;

[ActionCategory("Collection")]
public class RewardedAdsFTUEAction : CollectionAction
{
    CinematicPopup m_cinematicPopup;

    public override void OnEnter()
    {
        base.OnEnter();

        if (saveService.playerData.rewardedAdsFTUEShown)
        {
            Finish();
            return;
        }

        if (saveService.playerData.highestLevelCompletedIndex < 25)
        {
            Finish();
            return;
        }

        if (!Sony.Advertising.IsPlacementReady(Sony.AdLocation.COLLECTIONCOINS))
        {
            Finish();
            return;
        }

        // A missing variable is treated like false, so the tutorial runs only when the FSM sets
        // "NoFTUE" to true.
        HutongGames.PlayMaker.FsmBool NoFTUE = Fsm.GetFsmBool("NoFTUE");
        if (NoFTUE == null || !NoFTUE.Value)
        {
            Finish();
            return;
        }

        StartCoroutine(StartPopup());
    }

    IEnumerator StartPopup()
    {
        m_cinematicPopup = popupService.GetPopup<CinematicPopup>("CinematicPopup");
        // The cinematic popup is shared, so this waits until another sequence has stopped using
        // it.
        while (m_cinematicPopup.isActiveAndEnabled)
        {
            yield return null;
        }

        CinematicData cinematicData = cinematicDatabase.GetCinematicData("RewardedAdsFTUE_Dialog");

        m_cinematicPopup.RunCinematic(cinematicData);
        // The handler is subscribed after RunCinematic and before the popup opens.
        m_cinematicPopup.DoneEvent += OnCinematicPopupFinished;
        popupService.OpenAndCloseOthers(m_cinematicPopup);
    }

    void OnCinematicPopupFinished()
    {
        m_cinematicPopup.DoneEvent -= OnCinematicPopupFinished;
        popupService.ClosePopup(m_cinematicPopup);
        m_cinematicPopup = null;

        // The handler is subscribed after ShowAdFTUE returns, and the action finishes only when
        // RewardedVideoFinished fires after that.
        RewardedAdFreeCoins.ShowAdFTUE();
        RewardedAdFreeCoins.RewardedVideoFinished += OnVidoeAdFinished;
    }

    void OnVidoeAdFinished()
    {
        RewardedAdFreeCoins.RewardedVideoFinished -= OnVidoeAdFinished;
        Finish();
    }
}
