using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// One pointer from the first touch, or from the left mouse button when there are no touches.
	/// Positions are in world space (main camera, z = 0).
	/// </summary>
	public static class MouseInput
	{
		/// <summary>
		/// down: the pointer is held this frame; drag: a press was released this frame, which ends
		/// an aim.
		/// </summary>
		public static void GetMouse(out Vector3 position, out bool drag, out bool down, out int fingerId)
		{
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				position = ToWorld(touch.position);
				fingerId = touch.fingerId;
				drag = touch.phase == TouchPhase.Ended;
				down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
				return;
			}

			position = ToWorld(Input.mousePosition);
			fingerId = 0;
			drag = Input.GetMouseButtonUp(0);
			down = Input.GetMouseButton(0);
		}

		public static bool GetMouseDown()
		{
			Vector3 position;
			bool drag, down;
			int fingerId;
			GetMouse(out position, out drag, out down, out fingerId);
			return down;
		}

		public static bool GetMouseUp()
		{
			Vector3 position;
			return GetMouseUp(out position);
		}

		public static bool GetMouseUp(out Vector3 position)
		{
			bool drag, down;
			int fingerId;
			GetMouse(out position, out drag, out down, out fingerId);
			return drag;
		}

		private static Vector3 ToWorld(Vector3 screenPosition)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return screenPosition;
			}
			Vector3 worldPosition = camera.ScreenToWorldPoint(screenPosition);
			worldPosition.z = 0f;
			return worldPosition;
		}
	}
}
