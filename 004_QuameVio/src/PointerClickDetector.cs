/*
 * Logs the current frame number whenever the UI event system reports a click on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerClickDetector : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick (PointerEventData eventData)
	{
		LogIt.Log(Time.frameCount + " PointerClickDetector.OnPointerClick is running");
	}
}
