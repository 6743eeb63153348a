/*
 * On Awake, instantiates m_prefab as a child and resets its local position, rotation and scale to
 * identity.
 */
using UnityEngine;

public class PrefabPlacement : MonoBehaviour
{
	public GameObject m_prefab;

	void Awake ()
	{
		GameObject go = Instantiate(m_prefab, transform, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
	}
}
