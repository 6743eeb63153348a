/*
 * Assigns a PlacematPlayerData set in the Inspector as the presenter's model, at Start or when
 * called directly.
 */
using UnityEngine;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
	public class PlacematTester : MonoBehaviour {
		[SerializeField]private PlacematPresenter m_presenter;
		[SerializeField]private PlacematPlayerData m_model;

		private void Start () {
			SendModelToPresenter();
		}

		public void SendModelToPresenter () {
			m_presenter.Model = m_model;
		}
	}
}
