/*
 * Shows how much a bubble queue's count has changed since counting began, and stops once a
 * firework launcher starts. StartCounting records the queue's count as a baseline and subscribes
 * to the launcher's start event. Update writes the difference to the text each frame until the
 * launcher is playing. The start event or StopCounting drops both references and leaves the last
 * value shown.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Display the count of bubbles exploded from starting point to firework start
/// </summary>
public class DebugLevelEditorExtraBubbleCount : MonoBehaviour
{
    [SerializeField]
    private Text m_bubbleCount;

    private BubbleFireworkLauncher fireworks;
    private BubbleQueue queue;
    private int startCount;

    private void Awake()
    {
        // Hidden until StartCounting is called.
        m_bubbleCount.enabled = false;
    }

    internal void StartCounting( BubbleQueue bubbleQueue, BubbleFireworkLauncher fireworksLauncher)
    {
        LogIt.Log(this, "Got bubbleQueue with hashcode " + bubbleQueue.GetHashCode());
        m_bubbleCount.enabled = true;
        queue = bubbleQueue;
        // Baseline: with 30 here and a later count of 42, Update shows 12.
        startCount = queue.bubbleCount;
        fireworks = fireworksLauncher;
        // Unsubscribing first keeps repeated calls from adding the handler twice.
        fireworks.BubbleFireworkStartEvent -= HandleFireworksStart;
        fireworks.BubbleFireworkStartEvent += HandleFireworksStart;
    }

    private void HandleFireworksStart()
    {
        if (fireworks != null)
        {
            fireworks.BubbleFireworkStartEvent -= HandleFireworksStart;
        }

        StopCounting();
    }

    private void Update()
    {
        if (queue != null && fireworks != null)
        {
            m_bubbleCount.text = (queue.bubbleCount - startCount).ToString();

            if (fireworks.isPlaying)
            {
                // Clearing both references stops updates and freezes the text at its last value.
                fireworks = null;
                queue = null;
            }
        }
    }

    internal void StopCounting()
    {
        queue = null;
        fireworks = null;
    }
}
