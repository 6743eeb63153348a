using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Game setup for this mode. It creates a bubble shooter for a level, using the segmented
    /// shooter prefab for the two boss modes and the base prefab otherwise. It announces the
    /// instance, then initializes it, loads the level and spawns row numbers, in that order.
    /// Winning opens the WinProgressPopup, and its next event closes the popup and goes to the
    /// world map.
    /// </summary>
    public class SmurfsTestGame : QuameVio.ExampleProject.TestGame
    {
    #region Variables
    
        [SerializeField]
        private QuameVio.BubbleShooter.BubbleShooter m_segmentedBubbleShooterPrefab;

    #endregion Variables
    #region Properties
    #endregion Properties
    #region GameInitAndLoading
    
        protected override QuameVio.BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)

        {       
            // Null level data creates nothing and returns null.
            QuameVio.BubbleShooter.ILevelData smurfsLevelData = lData;

            if (smurfsLevelData != null)
            {
                Debug.Log("SmurfsTestGame sees that this game mode is " + smurfsLevelData.GameMode);
                
                QuameVio.BubbleShooter.BubbleShooter smurfsBubbleShooter = null;
                
                // GameMode is a string, so it is compared with the enum member names.
                if (smurfsLevelData.GameMode == GameMode.BossOnly.ToString() || smurfsLevelData.GameMode == GameMode.BossWithNpc.ToString())
                {
                    smurfsBubbleShooter = Instantiate(m_segmentedBubbleShooterPrefab);
                }
                
                else
                    smurfsBubbleShooter = Instantiate(bubbleShooterPrefab);
                
                // Listeners get the shooter before Init and Load run on it.
                AnnounceBubbleShooterInstantiated(smurfsBubbleShooter);
                
                smurfsBubbleShooter.Init();
                smurfsBubbleShooter.Load(smurfsLevelData, 0, true);
                
                // Row numbers are spawned only after Load, which comes first in this sequence.
                smurfsBubbleShooter.Board.SpawnRowNumbers();
    
                return smurfsBubbleShooter;
            }

            return null;
        }
        
    #endregion GameInitAndLoading
    #region Win
    
        protected override void Win()
        {
            OpenMivilinWinPopup();
        }

        private void OpenMivilinWinPopup()
        {
            // Without an injected popupService, a win logs an error and shows no popup.
            if (popupService == null)
            {
                Debug.LogError("SmurfsTestGame did not have a popupService properly injected!");
                return;
            }
            
            WinProgressPopup winProgressPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
            // CloseWinPopup removes this handler again, so reopening the popup does not leave
            // duplicate subscriptions.
            winProgressPopup.NextEvent += OnMivilinWinPopupConfirmClicked;            
            popupService.OpenAndCloseOthers(winProgressPopup);
        }

        private void OnMivilinWinPopupConfirmClicked()
        {
            // The popup is closed, and its handler removed, before leaving for the world map.
            CloseWinPopup();
            GoToWorldMap();

        }

        private void CloseWinPopup()
        {
            WinProgressPopup winProgressPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
            winProgressPopup.NextEvent -= OnMivilinWinPopupConfirmClicked;
            popupService.ClosePopup(winProgressPopup);
        }
        
    #endregion Win
    }
}
