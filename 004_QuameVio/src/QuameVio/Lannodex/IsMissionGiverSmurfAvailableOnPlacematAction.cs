/*
 * A PlayMaker branch action. It sends yesEvent when the current mission has a giver id and the
 * placemat reports that NPC as available in the current location. It sends noEvent in every other
 * case, including when there is no mission. It finishes in the same frame.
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
    [ActionCategory ("Collection")]
    public class IsMissionGiverSmurfAvailableOnPlacematAction : CollectionAction {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public override void OnEnter () {
            base.OnEnter();

            string missionGiverNpcId = GetMissionGiverNpcId();
            // A missing mission and an empty giver id both lead to noEvent, so the FSM always gets
            // exactly one event.
            if (!string.IsNullOrEmpty(missionGiverNpcId)) {
                if (placematPresenter.IsSmurfAvailableInCurrentLocation(missionGiverNpcId)) {
                    Fsm.Event(yesEvent);
                }
                else
                {
                    Fsm.Event(noEvent);
                }
            } else {
                Fsm.Event(noEvent);
            }
            Finish();
        }

        string GetMissionGiverNpcId () {
            MissionInfo currentMission = missionService.GetCurrentMissionInfo();
            if (currentMission == null) {
                LogIt.Error("PanToMissionGiverAction", "null newMission");
                return null;
            }

            return currentMission.missionGiverSmurfId;
        }
    }
}
