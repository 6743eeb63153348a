/*
 * Lets a Unity component be handled through the repositionable interface, and logs the frame
 * number on each pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Concrete base class that implements repositionable attributes
	/// </summary>
	public class BasePlacematRepositionable : MonoBehaviour, IPlacematRepositionable, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
			LogIt.Log(Time.frameCount + " BasePlacematRepositionable.OnPointerClick");
		}

		/// <summary>
		/// Explicit implementation returns the component's own Transform.
		/// </summary>
		Transform IPlacematRepositionable.transform
		{
			get
			{
				return transform;
			}
		}
	}
}
