/*
 * A PlayMaker action that turns on the streak event HUD, initializes it with the currently active
 * event, and finishes immediately.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class InitializeStreakEventHUD : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            hud.StreakEventHudRef.gameObject.SetActive(true);
            hud.StreakEventHudRef.Init(StreakEventsManager.GetActiveEvent());

            Finish();
        }
    }
}
