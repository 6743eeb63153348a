/*
 * Plays a sound effect whenever the Facebook service reports a successful login. The clip is
 * loaded from Resources on first use and cached in a static field that all instances share.
 */
using UnityEngine;

/// <summary>
/// Plays a FB login success SFX on specific facebook event
/// </summary>
public class PlaySfxOnFacebookLogin : MonoBehaviour
{
    private const string SfxResourcesPath = "Smurfs_SFX_FacebookButton_Up";

    private static AudioClip _sLoginSuccessSfx;

    void Start()
    {
        // The handler is static, so removing it before adding it leaves a single subscription
        // however many instances run Start.
        FbService.instance.LoginSuccessEvent -= PlayLoginSfx;
        FbService.instance.LoginSuccessEvent += PlayLoginSfx;
    }

    private static void PlayLoginSfx()
    {
        if (_sLoginSuccessSfx == null)
        {
            _sLoginSuccessSfx = Resources.Load<AudioClip>(SfxResourcesPath);
        }

        if (_sLoginSuccessSfx == null)
        {
            LogIt.Error("PlaySfxOnFacebookLogin", "Error loading sfx");
        }
        else
        {
            AudioManager.instance.PlaySoundEffect(_sLoginSuccessSfx);
        }
    }
}
