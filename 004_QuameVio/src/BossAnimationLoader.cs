/*
 * Loads a boss animation prefab from Resources without blocking, makes an instance of it as a
 * child of this object and hands that instance to the caller's callback. LoadBossAnimation only
 * starts a coroutine. The coroutine does the work over several frames and reports through the
 * callback, which gets null on each failure path. The m_currentlyLoading flag allows one load at a
 * time per component. The last successful instance is kept for the bossAnim property.
 */
using System.Collections;
using UnityEngine;

public class BossAnimationLoader : MonoBehaviour 
{
    public enum Boss
    {
        Gargamel,
        Azrael,
        Monty
    }

    /// <summary>
    /// Set while a load coroutine runs. Every exit after it is set clears it again, so a failed
    /// load does not block later loads.
    /// </summary>
    private bool m_currentlyLoading = false;

    private BossAnimationController m_bossAnimationController;

    /// <summary>
    /// Null until the first load succeeds. Each later successful load overwrites it with the new
    /// instance.
    /// </summary>
    public BossAnimationController bossAnim
    {
        get
        {
            return m_bossAnimationController;
        }
    }

    [SerializeField]
    private string m_gargamelResourcesPath = "BossAnims/Gargamel";
    [SerializeField]
    private string m_azraelResourcesPath = "BossAnims/Azrael";
    [SerializeField]
    private string m_montyResourcesPath = "BossAnims/Monty";

    /// <summary>
    /// Returns at once. The result arrives through finishedCallback, usually on a later frame.
    /// </summary>
    public void LoadBossAnimation(System.Action<BossAnimationController> finishedCallback, Boss bossType)
    {
        StartCoroutine(LoadBossAnimationRoutine(finishedCallback, bossType));
    }

    private IEnumerator LoadBossAnimationRoutine(System.Action<BossAnimationController> finishedCallback, Boss bossType)
    {
        // A second request made during a load is answered with null right away; it is not queued.
        if (m_currentlyLoading)
        {
            LogIt.Error("BossAnimationLoader", "LoadGargamelAnimationRoutine is already running");
            if (finishedCallback != null)
            {
                finishedCallback(null);
            }
            yield break;
        }
        m_currentlyLoading = true;

        ResourceRequest animLoadingRequest = new ResourceRequest();

        // Any value other than the two checked takes the final branch, so the enum's first member
        // also acts as the fallback.
        if (bossType == Boss.Azrael)
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_azraelResourcesPath);
        }
        else if (bossType == Boss.Monty)
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_montyResourcesPath);
        }
        else
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_gargamelResourcesPath);
        }

        if (animLoadingRequest == null)
        {
            LogIt.Error("BossAnimationLoader", "Null animLoadingRequest");
            if (finishedCallback != null)
            {
                finishedCallback(null);
            }
            m_currentlyLoading = false;
            yield break;
        }

        // Yielding a ResourceRequest resumes this coroutine once the asset load has completed.
        yield return animLoadingRequest;

        // The cast gives null both when nothing exists at the path and when the asset there is not
        // a BossAnimationController.
        BossAnimationController prefabFromResources = animLoadingRequest.asset as BossAnimationController;
        if (prefabFromResources == null)
        {
            LogIt.Error("BossAnimationLoader", "Null prefabFromResources");
            if (finishedCallback != null)
            {
                finishedCallback(null);
            }
            m_currentlyLoading = false;
            yield break;
        }

        m_bossAnimationController = Instantiate(prefabFromResources, transform);
        // Set after parenting, so the instance sits at the loader's origin at unit scale whatever
        // the prefab's stored transform was.
        m_bossAnimationController.transform.localScale = Vector3.one;
        m_bossAnimationController.transform.localPosition = Vector3.zero;
        // Copies this loader's layer onto the instance and its children.
        GameObjectExtensions.SetLayerForChildren(m_bossAnimationController.gameObject, gameObject.layer, false);

        if (finishedCallback == null)
        {
            LogIt.Error(this, "null finishedCallback");
        }
        else
        {
            finishedCallback(m_bossAnimationController);
        }

        m_currentlyLoading = false;
    }
}
