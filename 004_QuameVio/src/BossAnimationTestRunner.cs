/*
 * Test harness that asks a BossAnimationLoader on the same GameObject for a boss animation in
 * Start. Once the animation arrives, it triggers a randomly chosen boss animation every two
 * seconds for as long as the component runs. Awake looks up the loader so that Start can use it. A
 * null result from the loader stops the cycle before it begins.
 */
using System.Collections;
using UnityEngine;

public class BossAnimationTestRunner : MonoBehaviour 
{
    private BossAnimationController bossAnim;

    private BossAnimationLoader bossLoader;

    void Awake()
    {
        bossLoader = GetComponent<BossAnimationLoader>();
        if (bossLoader == null)
        {
            Debug.LogError(Time.frameCount + " Awake cannot find bossLoader!");
        }
    }

    // Use this for initialization
    void Start() 
    {
        if (bossLoader == null)
        {
            Debug.LogError(Time.frameCount + " Awake cannot find bossLoader!");
            return;
        }
        bossLoader.LoadBossAnimation(HandleAnimLoaded, BossAnimationLoader.Boss.Gargamel);
    }

    private void HandleAnimLoaded(BossAnimationController obj)
    {
        bossAnim = obj;
        if (bossAnim == null)
        {
            Debug.LogError(Time.frameCount + " HandleAnimLoaded got a null animation.");
            return;
        }

        StartCoroutine(PlayRandomBossAnimationRoutine());
    }

    /// <summary>
    /// Loops forever. It ends only when Unity stops the coroutine, for example when the object is
    /// disabled or destroyed.
    /// </summary>
    private IEnumerator PlayRandomBossAnimationRoutine()
    {
        while(true)
        {
            yield return new WaitForSeconds(2f);
            PlayRandomBossAnimation();
        }
    }

    private void PlayRandomBossAnimation()
    {
        if (bossAnim == null)
        {
            Debug.LogError(Time.frameCount + " HandleAnimLoaded got a null animation.");
            return;
        }

        // The integer overload of Random.Range excludes its upper bound, so 0 to 5 covers exactly
        // the six cases below.
        int random = Random.Range(0, 6);
        switch(random)
        {
            case 0:
            bossAnim.Cast();
            break;

            case 1:
            bossAnim.Die();
            break;

            case 2:
            bossAnim.GetHit();
            break;

            case 3:
            bossAnim.Intro();
            break;

            case 4:
            bossAnim.LowHealth();
            break;

            case 5:
            bossAnim.RaiseBubbles();
            break;
        }
    }
}
