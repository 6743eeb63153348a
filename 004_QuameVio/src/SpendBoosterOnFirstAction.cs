using UnityEngine;

/// <summary>
/// This component has empty Start and Update methods.
/// </summary>
public class SpendBoosterOnFirstAction : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
