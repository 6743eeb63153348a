/*
 * Watches one-finger or left-mouse drags for repeated, roughly circular strokes. Once
 * numOfCircleToActivate circles are counted in one drag, Update marks the player as a tester,
 * saves, sends an analytics event and plays a sound sequence, at most once. Each frame,
 * isGestureDone samples the pointer into gestureDetector and rejects paths that turn back sharply.
 * It counts a circle when the path is long but ends near its start. Lifting the finger or button
 * resets the count.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CircleGestureDetector : MonoBehaviour
{
    [SerializeField]
    private AudioClip m_cheatActiveClip;

    List<Vector2> gestureDetector = new List<Vector2>();
    Vector2 gestureSum = Vector2.zero;
    float gestureLength;
    int gestureCount;
    bool isProcessed;
    public int numOfCircleToActivate = 15;

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        if (isProcessed == false && isGestureDone())
        {
            StartCoroutine(PlaySoundEffectSequence());

            QuameVio.Lannodex.SmurfsSaveService.Instance.playerData.isTester = true;
            QuameVio.Lannodex.SmurfsSaveService.Instance.Save(false);

            Dictionary<String, System.Object> CustomEventParameters = new Dictionary<string, System.Object>
            {
                {"isTester", true}
            };
            Sony.Analytics.Custom_Event("userStats", CustomEventParameters);
            isProcessed = true;
        }
    }

    /// <summary>
    /// Checks to see if a circle gesture has been performed.
    /// </summary>
    /// <returns></returns>
    private bool isGestureDone()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touches.Length != 1)
            {
                gestureDetector.Clear();
                gestureCount = 0;
            }
            else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
                gestureDetector.Clear();
            }
            else if (Input.touches[0].phase == TouchPhase.Moved)
            {
                Vector2 point = Input.touches[0].position;

                // A point is stored only if it lies more than 10 pixels from the last stored one,
                // so each segment has a meaningful direction.
                if (gestureDetector.Count == 0 || (point - gestureDetector[gestureDetector.Count - 1]).magnitude > 10)
                {
                    gestureDetector.Add(point);
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                gestureDetector.Clear();
                gestureCount = 0;
            }
            else if (Input.GetMouseButton(0))
            {
                Vector2 point = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                if (gestureDetector.Count == 0 || (point - gestureDetector[gestureDetector.Count - 1]).magnitude > 10)
                {
                    gestureDetector.Add(point);
                }
            }
        }

        // --- Analyze the input in detector array
        if (gestureDetector.Count < 10)
            return false;

        gestureSum = Vector2.zero;
        gestureLength = 0;

        Vector2 prevDelta = Vector2.zero;

        // Sums the segment vectors into a net displacement and the segment lengths into a path
        // length. The loop bound leaves the newest point unused.
        for (int i = 0; i < gestureDetector.Count - 2; i++)
        {
            Vector2 delta = gestureDetector[i + 1] - gestureDetector[i];

            float deltaMagnitude = delta.magnitude;

            gestureSum += delta;
            gestureLength += deltaMagnitude;

            float dot = Vector2.Dot(delta, prevDelta);

            // A negative dot product means a turn of more than 90 degrees between samples, which
            // discards both the path and the count. The first segment compares with zero and
            // always passes.
            if (dot < 0f)
            {
                gestureDetector.Clear();
                gestureCount = 0;
                return false;
            }

            prevDelta = delta;
        }

        // A quarter of width plus height. For example, 1920 by 1080 gives 750.
        int screenDiagonalSum = (Screen.width + Screen.height) / 4;

        // Check for circle gesture
        if (gestureLength > screenDiagonalSum && gestureSum.magnitude < screenDiagonalSum / 2)
        {
            // With a threshold of 750, a path longer than 750 pixels that ends less than 375
            // pixels from its start counts as a circle. The path is cleared so the next circle is
            // measured afresh.
            gestureDetector.Clear();
            gestureCount++;
            if (gestureCount >= numOfCircleToActivate)
            {
                return true;
            }
        }

        return false;
    }

    private IEnumerator PlaySoundEffectSequence()
    {
        // Plays the clip five times, with gaps of 0.3, 0.2, 0.1 and 0.1 seconds.
        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
        yield return new WaitForSeconds(0.3f);

        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
        yield return new WaitForSeconds(0.2f);

        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
        yield return new WaitForSeconds(0.1f);

        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
        yield return new WaitForSeconds(0.1f);

        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
    }
}
