/*
 * Each enable instantiates a Resources prefab under targetRect, and each disable destroys that
 * instance.
 */
using UnityEngine;

public class UIPrefabLoader : MonoBehaviour {
	[SerializeField]
	private RectTransform targetRect;

	[SerializeField]
	private string prefabPathToInstantiate;

	private GameObject instantiatedObject;

	void OnEnable()
	{
		GameObject toInstantiate = Resources.Load(prefabPathToInstantiate) as GameObject;
		instantiatedObject = Object.Instantiate(toInstantiate);
		// Position and scale are reset after parenting, so the copy sits at the target's origin at
		// unit scale.
		instantiatedObject.transform.SetParent(targetRect);
		instantiatedObject.transform.localPosition = new Vector3(0,0,0);
		instantiatedObject.transform.localScale = new Vector3(1,1,1);
	}

	void OnDisable()
	{
		if(instantiatedObject != null)
		{
			Destroy(instantiatedObject);
		}
	}
}
