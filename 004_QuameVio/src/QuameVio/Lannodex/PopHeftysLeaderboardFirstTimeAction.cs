/*
 * Opens the challenge leaderboard the first time this action runs during each in-progress
 * challenge, and finishes at once in every other case. A per-challenge flag in SecurePlayerPrefs
 * records that the leaderboard was shown, and the action finishes when the leaderboard calls back.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using System;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopHeftysLeaderboardFirstTimeAction : CollectionAction
    {
        const string KEY_FIRSTTIME_LEADERBOARDOPEN = "KEY_FIRSTTIME_LEADERBOARDOPEN";

        public override void OnEnter()
        {
            base.OnEnter();

            if (ChallengeManager.challengeIsInProgress)
            {
                ActiveChallengeData currentChallengeData = ChallengeManager.GetCurrentChallengeState();

                // A challenge marked in progress with no state or an empty id is logged and
                // skipped rather than keyed on an empty id.
                if (currentChallengeData == null || String.IsNullOrEmpty(currentChallengeData.challengeId))
                {
                    LogIt.Error(this, "Challenge in progress and active challenge mismatch.");
                    Finish();
                    return;
                }

                // One key per challenge: challengeId "c7" gives "KEY_FIRSTTIME_LEADERBOARDOPEN" +
                // "c7", so each new challenge shows the leaderboard again.
                string key = KEY_FIRSTTIME_LEADERBOARDOPEN + currentChallengeData.challengeId;

                if (SecurePlayerPrefs.GetInt(key) == 0)
                {
                    hud.challengeModeHud.OpenHeftysChallengeLeaderboard(Finish);

                    // The flag is written and saved right after opening, not on close, so this
                    // challenge counts as shown even if the leaderboard never calls back.
                    SecurePlayerPrefs.SetInt(key, 1);
                    SecurePlayerPrefs.Save();
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }
    }
}
