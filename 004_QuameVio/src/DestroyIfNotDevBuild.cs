/*
 * Removes its whole GameObject during Awake, before Start runs.
 */
using UnityEngine;

public class DestroyIfNotDevBuild : MonoBehaviour
{
	private void Awake()
	{
		Destroy(gameObject);
	}
}
