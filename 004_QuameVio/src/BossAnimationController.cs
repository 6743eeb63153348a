/*
 * Keeps the boss hidden from Awake until Intro reveals it, then turns gameplay calls into animator
 * triggers and sound effects. Intro plays the intro clip at once and stores its channel. It
 * activates the animator object and enables the renderer at the end of that frame. Every clip sent
 * through PlaySFX is held back while that intro channel is still playing. Cast and Intro also
 * schedule the cast clip after a delay through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class BossAnimationController : MonoBehaviour
{
    [SerializeField] private Animator m_bossAnimator;
    [SerializeField] private SortingLayer m_sortingLayer;
    [SerializeField] private MeshRenderer m_renderer;
    [SerializeField] private AudioClip m_bossHitSFX;
    [SerializeField] private AudioClip m_bossIntroSFX;
    [SerializeField] private LocalizedAudio m_bossCastSFX = new LocalizedAudio();
    [SerializeField] private LocalizedAudio m_bossRaiseBubblesSFX = new LocalizedAudio();

    [System.Serializable]
    public struct AudioCoupling
    {
        public string language;
        public AudioClip bossSFX;
    }

    /// <summary>
    /// Channel of the intro sound, or null when no intro sound was started; PlaySFX checks it to
    /// keep other clips from overlapping the intro.
    /// </summary>
    private int? m_introSfxId;

    /// <summary>
    /// Hashed once so GetHit can compare it with the layer 0 state's shortNameHash, which is the
    /// state name without its layer path.
    /// </summary>
    private readonly int GetHitStateHash = Animator.StringToHash("Get Hit");

    /// <summary>
    /// Hides the renderer and deactivates the animator object so nothing of the boss shows until
    /// Intro runs.
    /// </summary>
    private void Awake()
    {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() is running. Setting renderer.enabled to false.");
        m_renderer.enabled = false;
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() set renderer.enabled to false. Going to deactivate the m_bossAnimator.gameObject");
        m_bossAnimator.gameObject.SetActive(false);
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() deactivated the m_bossAnimator.gameObject. Setting m_introSfxId to null");


        m_introSfxId = null;
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() complete");
    }

    public void Intro()
    {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() is running. Going to StartCoroutine(WaitThenPlaySound(2.6f))");
        // The cast clip, not the intro clip, is played here after 2.6 seconds; that delay runs in
        // parallel with the rest of Intro.
        StartCoroutine(WaitThenPlaySound(2.6f));

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() started coroutine(WaitThenPlaySound(2.6f)). Now setting m_introSfxId");
        // On the first call m_introSfxId is still null from Awake, so PlaySFX lets the intro clip
        // through; if it fails, the id stays null and later clips are not held back.
        m_introSfxId = PlaySFX(m_bossIntroSFX);
       
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() set m_introSfxId to " + m_introSfxId + ". Setting boss animator game object to true.");
        m_bossAnimator.gameObject.SetActive(true);

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() set boss animator game object to true. Going to start the show renderer coroutine");
        // The renderer is enabled only at the end of the frame, after the animator object has been
        // activated.
        StartCoroutine(ShowRenderer());

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() is done");

    
    }

    IEnumerator ShowRenderer()
    {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer is running. Going to wait for end of frame.");
        yield return new WaitForEndOfFrame();
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer waited for the end of frame. Going to enable the renderer now.");
        m_renderer.enabled = true;
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer renderer is enabled. Coroutine complete");
    }

    internal void GetHit()
    {
        PlaySFX(m_bossHitSFX);

        // The trigger is set only when layer 0 is not already in Get Hit, so repeated hits do not
        // queue another trigger that would restart the animation.
        if (m_bossAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != GetHitStateHash)
        {
            m_bossAnimator.SetTrigger("GetHitState");
        }
	}

    internal void Cast()
    {
        StartCoroutine(WaitThenPlaySound(1.1f));
        m_bossAnimator.SetTrigger("CastState");
    }

    IEnumerator WaitThenPlaySound(float delay)
    {
        // WaitForSeconds counts scaled time, so a paused time scale delays the clip too.
        yield return new WaitForSeconds(delay);
        // This goes to AudioManager directly, so the intro gate in PlaySFX does not apply to the
        // cast clip.
        AudioManager.instance.PlaySFXOnceWithinOneSecond(m_bossCastSFX.audio);
    }

    internal void Die()
    {
        m_bossAnimator.SetTrigger("DeathState");
        //reset bosses layer to front for animations
        m_sortingLayer.sortingLayerName = "Default";
    }

    internal void LowHealth()
    {
        m_bossAnimator.SetInteger("WhichIdle",1);
    }

    internal void RaiseBubbles()
    {
        PlaySFX(m_bossRaiseBubblesSFX.audio);
        m_bossAnimator.SetTrigger("RaiseBubblesState");

       
    }

    /// <summary>
    /// Returns null when the clip is null, when the intro sound is still playing, or when
    /// AudioManager reports it could not play; otherwise it returns the channel from the out
    /// parameter.
    /// </summary>
    private int? PlaySFX(AudioClip sfx)
    {
        LogIt.Log(this, Time.frameCount + " PlaySFX is running.");
       
        int channel = 0;

        if (sfx != null)
        {
            if (!m_introSfxId.HasValue || !AudioManager.instance.IsSoundEffectPlaying(m_introSfxId.Value))
            {
                if (AudioManager.instance.PlaySoundEffect(sfx, out channel))
                {
                    LogIt.Log(this, Time.frameCount + " Got the id of the boss sound effect playing.");
                    return channel;
                }
            }
        }
        LogIt.Log(this, Time.frameCount + " did not play sound effect. returning null.");
        return null;
    }

	
}
