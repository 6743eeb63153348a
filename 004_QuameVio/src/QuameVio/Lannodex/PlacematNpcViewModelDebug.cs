/*
 * Mirrors a PlacematNpcView's view model into serialized fields every frame so its state can be
 * watched in the Unity Inspector. Awake fetches the PlacematNpcView on the same GameObject once,
 * and Update copies values from its DebugViewModel. The copy runs only from the view model to the
 * fields, so anything typed into the Inspector is overwritten on the next frame.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class PlacematNpcViewModelDebug : MonoBehaviour
	{
		[SerializeField] private string m_npcTypeId;
		[SerializeField] private string m_uniqueNpcId;
		[SerializeField] private bool m_pickUpAndStorageAllowed;
		[SerializeField] private bool m_blockedFromDropped;
		[SerializeField] private bool m_npcFinishedStorageAnimation;
		[SerializeField] private bool m_isWalking;
		[SerializeField] private Vector2 m_direction;
		[SerializeField] private float m_earliestWalkTime;
		/// <summary>
		/// Holds Time.time from the same frame so it can be compared with m_earliestWalkTime.
		/// </summary>
		[SerializeField] private float m_timeTime;
		[SerializeField] private bool m_shouldWave;
		[SerializeField] private Vector2 m_placematPosition;
		[SerializeField] private bool m_isPickedUp;
		[SerializeField] private bool m_triggerDestroy;
		private PlacematNpcView m_view;

		private void Awake()
		{
			m_view = GetComponent<PlacematNpcView>();
		}

		private void Update()
		{
			// Without the view or its view model nothing is copied, and the fields keep their last
			// values.
			if (m_view == null)
			{
				return;
			}

			IPlacematNpcViewModel viewModel = m_view.DebugViewModel;

			if (viewModel == null)
			{
				return;
			}

			m_npcTypeId = viewModel.NpcTypeId;
			m_uniqueNpcId = viewModel.UniqueNpcId;
			m_pickUpAndStorageAllowed = viewModel.PickUpAndStorageEnabled;
			m_blockedFromDropped = viewModel.BlockedFromDropping;
			m_npcFinishedStorageAnimation = viewModel.NpcFinishedStorageAnimation;
			m_isWalking = viewModel.IsWalking;
			m_direction = viewModel.Direction;
			m_earliestWalkTime = viewModel.EarliestWalkTime;
			m_timeTime = UnityEngine.Time.time;
			m_shouldWave = viewModel.ShouldNotWalk;
			m_placematPosition = viewModel.PlacematLocalPosition;
			m_isPickedUp = viewModel.IsPickedUp;
			m_triggerDestroy = viewModel.TriggerDestroy;
		}
	}
}
