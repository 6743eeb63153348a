/*
 * Exposes the first awakened runner as Instance; later copies destroy only their component.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
	public static CoroutineRunner Instance { get; private set; }

	private void Awake()
	{
		if (Instance != null && Instance.gameObject != null)
		{
			Destroy(this);
			return;
		}

		Instance = this;
	}
}
