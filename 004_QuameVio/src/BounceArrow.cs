/*
 * On start, begins an endless linear iTween ping-pong that moves the object 0.6 units along its
 * own Y axis and back, each leg taking half a second.
 */
using UnityEngine;
using System.Collections;

public class BounceArrow : MonoBehaviour
{

	void Start ()
    {
        Hashtable iTParam = new Hashtable();
        iTParam.Add("amount", new Vector3(0.0f, 0.6f, 0.0f));
        iTParam.Add("space", Space.Self);
        iTParam.Add("time", 0.5f);
        iTParam.Add("loopType", iTween.LoopType.pingPong);
        iTParam.Add("easeType", iTween.EaseType.linear);
        iTween.MoveBy(gameObject, iTParam);

	}
	
	void Update () {
		
	}
}
