using System;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class PinchToZoom : MonoBehaviour
	{
		public event Action<bool> Zooming;

		[SerializeField]
		private RectTransform m_transformToScale;

		[SerializeField]
		public StandaloneInputModule m_inputToDisable;
		[SerializeField]
		public ScrollRect m_scrollRectToDisable;

		[SerializeField]
		public float m_minScale = 1f;
		[SerializeField]
		public float m_maxScale = 3f;

		[SerializeField]
		public float m_scaleSpeedFactor = 3f;

		[SerializeField]
		private CollectionHudManager m_collectionHudManager;

		[SerializeField]
		private float m_targetScale;

		private bool m_forcingZoom;
		private float? m_distanceLastFrame;

		bool PinchToZoomActive;

		private IPopupService m_popupService { get { return NewPopupService.Instance; } }


		#region Public API

		public float minScale { get { return m_minScale; } set { m_minScale = value; } }
		public float maxScale { get { return m_maxScale; } set { m_maxScale = value; } }
		public float targetScale { get { return m_targetScale; } set { m_targetScale = value; } }

		#endregion


		#region Monobehaviour Callbacks

		private void OnEnable()
		{
			m_collectionHudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
		}

		private void OnDisable()
		{
			if (m_collectionHudManager != null)
			{
				m_collectionHudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
			}
		}

		#endregion


		#region Zoom Manipulation Internal layer

		internal void ForceZoom(float forcedScale)
		{
			m_forcingZoom = true;
			m_targetScale = forcedScale;
		}


		public void UnforceZoom()
		{
			m_forcingZoom = false;
		}

		#endregion


		private void HandleGoingToGameplayStarted()
		{
			m_forcingZoom = false;
			// Going back to play halves the zoom target, but never below m_minScale.
			m_targetScale = Mathf.Max(0.5f * m_targetScale, m_minScale);
		}

		private void Update()
		{
			if (!m_forcingZoom)
			{
				// Pinching is ignored while a popup is open.
				if (Input.touchCount >= 2 && m_popupService.activePopup == null)
				{
					// setup: start pinch zoom
					if (!PinchToZoomActive)
					{
						PinchToZoomActive = true;
						// notify outside world
						if (Zooming != null)
						{
							Zooming(true);
						}
					}
					// we know there are 2 touches (as of the above conditional)

					// if no distance from last frame
					if (m_distanceLastFrame == null)
					{
						// The first frame of a pinch only records the finger distance, so the
						// scale cannot jump.
						m_distanceLastFrame = GetDistanceBetweenTouches();
					}
					// we know there's a  distance from last frame
					else
					{
						// get the distance between new touches
						float? newDistance = GetDistanceBetweenTouches();

						if (newDistance == null)
						{
							LogIt.Error("PinchToZoom", "null newDistance");
							return;
						}

						// if there is distance from last frame
						if (m_distanceLastFrame != null)
						{
							// positive means zoom in, negative means zoom out
							float deltaGetDistance = newDistance.Value - m_distanceLastFrame.Value;
							// Normalize the distance by the average screen dimension
							float deltaNormalized = deltaGetDistance / ((Screen.width + Screen.height) / 2);

							m_targetScale *= (1 + deltaNormalized);
							Debug.Log(Time.frameCount + " Multiplied localScale by " + (1 + deltaNormalized) + ". It is now " + m_transformToScale.localScale);
						}

						m_distanceLastFrame = newDistance;
					}
				}
				else
				{
					m_distanceLastFrame = null;
					// teardown: end pinch zoom
					if (Input.touchCount <= 0 && PinchToZoomActive)
					{
						PinchToZoomActive = false;
						// notify outside world
						if (Zooming != null)
						{
							Zooming(false);
						}
					}
				}
			}

			if (m_minScale > m_maxScale)
			{
				if (!m_forcingZoom)
				{
					LogIt.Error("PinchToZoom", "m_minScale should always be less than m_maxScale");
					// When the limits are inverted, the target becomes their midpoint.
					m_targetScale = 0.5f * (m_minScale + m_maxScale);
				}
			}
			else if (!m_forcingZoom)
			{
				// Clamp between m_minScale and m_maxScale
				m_targetScale = Mathf.Clamp(m_targetScale, m_minScale, m_maxScale);

				
			}

			//lerp between current local scale and target scale based on the magic number m_scaleSpeedFactor
			float newLerpedScale = Mathf.Lerp(m_transformToScale.localScale.x, m_targetScale, m_scaleSpeedFactor * Time.deltaTime);

			Vector3 desiredScale = newLerpedScale * Vector3.one;
			if (desiredScale != m_transformToScale.localScale)
			{
				//if we are modifying the scale, update all the things
				m_transformToScale.localScale = newLerpedScale * Vector3.one;

				// A velocity near zero stops scroll inertia while the content changes size.
				m_scrollRectToDisable.velocity = new Vector2(0.00001f, 0.000001f); //Magic numbers to reset velocity.
				Canvas.ForceUpdateCanvases();
				// After a rescale the normalized positions are clamped back into 0–1 so the
				// content stays within bounds.
				m_scrollRectToDisable.horizontalNormalizedPosition = Mathf.Clamp(m_scrollRectToDisable.horizontalNormalizedPosition, 0f, 1f);
				m_scrollRectToDisable.verticalNormalizedPosition = Mathf.Clamp(m_scrollRectToDisable.verticalNormalizedPosition, 0f, 1f);
			}
			//this little nudge back into compliance must be set no matter what
			m_targetScale = Mathf.Max(m_targetScale, m_minScale);
		}

		/// <summary>
		/// Gets the distance between two touches, or null if there are fewer than two touches.
		/// </summary>
		/// <returns>The distance between touches.</returns>
		private float? GetDistanceBetweenTouches()
		{
			//Only does this work for 2 fingers
			if (Input.touchCount < 2)
			{
				LogIt.Error("PinchToZoom", "Can only get distance between two touches.");
				return null;
			}

			Touch touch0 = Input.GetTouch(0);
			Touch touch1 = Input.GetTouch(1);
			return Vector2.Distance(touch0.position, touch1.position);
		}
	}
}
