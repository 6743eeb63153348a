/*
 * Hides its own game object two seconds after the scene starts, using a coroutine launched from
 * Start.
 */
using UnityEngine;
using System.Collections;

public class CustomSplash : MonoBehaviour
{
	void Start()
    {
		StartCoroutine(DelayAndFade());
    }


    IEnumerator DelayAndFade()
    {
        yield return new WaitForSeconds( 2.0f);
        gameObject.SetActive( false);
    }
}
