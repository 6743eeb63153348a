/*
 * Processes any saved deeplink and finishes only when that processing calls its completion
 * callback.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class ProcessDeeplinkAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            Sony.Deeplinks.ProcessSavedDeeplink(() => { Finish(); });
        }
    }
}
