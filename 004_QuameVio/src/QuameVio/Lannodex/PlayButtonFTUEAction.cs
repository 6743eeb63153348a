/*
 * Shows the play-button first-time tutorial once per player. The first entry records the tutorial
 * as completed, spawns a down-arrow under the popup attach point, opens the tutorial popup and
 * limits input to playing a level. Later entries finish at once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PlayButtonFTUEAction : CollectionAction
    {
        public GameObject downArrow;
        public Vector3 localPositionForArrow;

        const string SMURF_INITIAL_FTUE_PLAY_BUTTON = "smurfs_initial_ftue_play_button";

        public override void OnEnter()
        {
            base.OnEnter();

            if (!saveService.playerData.completedFtues.Contains(SMURF_INITIAL_FTUE_PLAY_BUTTON))
            {
                // The id is added and saved before anything is shown, so every later entry takes
                // the else branch.
                saveService.playerData.completedFtues.Add(SMURF_INITIAL_FTUE_PLAY_BUTTON);
                saveService.Save(false);

                GameObject arrow = GameObject.Instantiate(downArrow);
                arrow.transform.SetParent(popupService.attachPoint);
                arrow.transform.localPosition = localPositionForArrow;
                arrow.transform.localScale = Vector3.one;

                hud.OpenFTUEPlayButtonPopup();

                // From here on, only the PLAY_LEVEL input gets through the locker.
                InputLocker.allowedInputs = InputLocker.Inputs.PLAY_LEVEL;

                // This branch never calls Finish, so the action stays entered; only the else
                // branch finishes it.
                Sony.Analytics.Tutorial_Event("playButtonFTUE");
            }
            else
            {
                Finish();
            }
        }
    }
}
