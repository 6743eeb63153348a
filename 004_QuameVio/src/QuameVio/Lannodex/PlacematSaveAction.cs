/*
 * Saves player data with Save(false) on entry and finishes in the same call, without waiting.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PlacematSaveAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            saveService.Save(false);
            Finish();
        }
    }
}
