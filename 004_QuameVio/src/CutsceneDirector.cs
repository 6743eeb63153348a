using UnityEngine;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;

public class CutsceneDirector : MonoBehaviour
{
	[SerializeField] private AudioClip m_nextSceneBGM;

	public void PlayNextSceneBGM()
	{
		AudioManager.instance.PlayBackgroundMusic(m_nextSceneBGM);
	}

	public void SwitchScenes()
	{	
		// Puts the save at the start of the first mission before gameplay loads.
		SmurfsSaveService.Instance.playerData.currentMissionId = "FindSmurfette";
		SmurfsSaveService.Instance.playerData.lastLevelCompleted = -1;
		int levelIndex = 0;
		// The level is stored as one less than wanted because it is incremented on startup, so -1
		// opens level 0.
		BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex - 1); // The index gets incremented when we game initialize, this is a hacky way to override this
		BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
		BaseGameInitializer.SetLevelConfiguration("replayLevel", false);
		BaseGameInitializer.PlayLevel("SmurfsGameplay");
	}
}
