/*
 * Destroys its whole GameObject as soon as the component wakes.
 */
using UnityEngine;

public class DestroyIfNotCheatBuild : MonoBehaviour
{
	[SerializeField] private bool m_dontDestroyInEditor;

	private void Awake()
	{
		Destroy(gameObject);
	}
}
