/*
 * Polls the player's daily gift day once per second and reloads the Collection scene when it rises
 * above the streak recorded when polling started. Polling stops when the HUD starts launching a
 * game, when playerData becomes null, or after the reload.
 */
using System.Collections;
using QuameVio.Lannodex;

public class ReloadOnNewDailyGift : UnityEngine.MonoBehaviour
{

    static bool cheatingReported;

    internal void CheckForNewDailyGift(CollectionHudManager hud)
    {
        // A coroutine cannot run on an inactive object, so the check is skipped in that case.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(CheckForReloadRoutine(hud));
        }
    }

    IEnumerator CheckForReloadRoutine(CollectionHudManager hud)
    {
        var saveService = SmurfsSaveService.Instance;
        if (saveService == null || saveService.playerData == null || hud == null)
        {
            LogIt.Error(this, "missing playerData or hud");
            yield break;
        }
        int initialDay = saveService.playerData.dailyGiftStreak;
        while (saveService.playerData != null)
        {
            if (hud.IsGameLaunching)
            {
                yield break;
            }
            int? newDailyGiftDay = saveService.playerData.GetDailyGiftDay();
            if (newDailyGiftDay.HasValue)
            {
                // With a starting streak of 3, a gift day of 4 reloads the scene. A day of 3 or
                // less is logged only once per process, because the static flag is shared by all
                // instances, and polling continues.
                if (newDailyGiftDay.Value <= initialDay)
                {
                    if (!cheatingReported)
                    {
                        LogIt.Error(this, "How do we have a newDailyGiftDay of " + newDailyGiftDay.Value + " but our streak was originally already bigger at " + initialDay + "?");
                        cheatingReported = true;
                    }
                }
                else
                {
                    LogIt.Log(this, "Reloading due to a new Daily Gift day.");
                    ReloadCollectionScene();
                    yield break;
                }
            }
            yield return new UnityEngine.WaitForSeconds(1.0f);
        }
    }
    void ReloadCollectionScene()
    {
        QuameVio.BubbleShooter.LoadingScreen.LoadLevel("Collection");
    }

}
