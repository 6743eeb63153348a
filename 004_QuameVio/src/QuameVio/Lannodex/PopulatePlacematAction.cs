/*
 * Gives the placemat view model a fresh LocalPlayerPlacematModel, turns on scroll input on the HUD
 * when there is one, and finishes in the same call.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopulatePlacematAction : CollectionAction
    {
        /// <summary>
        /// Returns the save service's player data, or logs an error and returns null when either
        /// the instance or its data is missing.
        /// </summary>
        SmurfsPlayerData Model
        {
            get
            {
                if (SmurfsSaveService.Instance != null && SmurfsSaveService.Instance.playerData != null)
                {
                    return SmurfsSaveService.Instance.playerData;
                }
                else
                {
                    LogIt.Error(this, "Null playerData");
                    return null;
                }
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            PlacematViewModel.Model = new LocalPlayerPlacematModel();

            if (hud != null)
            {
                hud.ModifyScrollInput(true);
            }

            Finish();
        }
    }
}
