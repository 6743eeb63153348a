/*
 * Animates this object's local scale toward either 1.5 times the scale captured in Awake or back
 * to that scale, over 0.33 seconds with an ease-out curve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BigSmallScaler : MonoBehaviour
{
    void Awake()
    {
        OriginalScale = transform.localScale;
    }

    public Vector3 OriginalScale { get; private set; }

    public void Big()
    {
        // Stopping first keeps only one animation running, and the new one starts from whatever
        // scale the old one had reached.
        StopAllCoroutines();
        StartCoroutine(ScaleRoutine(transform, OriginalScale*1.5f, 0.33f));
    }

    public void Small()
    {
        StopAllCoroutines();
        StartCoroutine(ScaleRoutine(transform, OriginalScale, 0.33f));
    }

    private IEnumerator ScaleRoutine(Transform toScale, Vector3 targetScale, float totalTime)
    {
        Vector3 startScale = toScale.localScale;
        float elapsedTime = 0.0f;

        while(elapsedTime < totalTime)
        {
            elapsedTime += Time.deltaTime;
            float lerpValue = Interpolate.EaseOutQuad(0, 1, elapsedTime, totalTime);
            toScale.localScale = Vector3.Lerp(startScale, targetScale, lerpValue);
            yield return null;
        }
        
        yield return null;

        // Set after the loop so the final scale equals the target exactly.
        toScale.localScale = targetScale;
    }
}
