/*
 * A PlayMaker action that clears every mission-giver mark on the placemat through the presenter,
 * then finishes in the same frame.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class UnmarkMissionGiverAction : CollectionAction {
        public override void OnEnter () {
            base.OnEnter();
            placematPresenter.UnmarkMissionGivers();
            Finish();
        }
    }
}
