using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Carries its object, and the particles emitted under it, from where Init finds it to TargetAlt
	/// over m_travelTime seconds, then raises ParticleReachedTarget once.
	/// </summary>
	public class ParticleTarget2 : MonoBehaviour
	{
		[SerializeField]
		private float m_travelTime = 0.5f;

		private Vector3 m_startPosition;
		private float m_elapsed;
		private bool m_isTravelling;

		public event Action ParticleReachedTarget;

		public Transform TargetAlt { get; set; }

		public void Init()
		{
			m_startPosition = transform.position;
			m_elapsed = 0f;
			m_isTravelling = true;
		}

		private void Update()
		{
			if (!m_isTravelling)
			{
				return;
			}

			m_elapsed += Time.deltaTime;
			if (TargetAlt != null)
			{
				transform.position = Vector3.Lerp(m_startPosition, TargetAlt.position, m_elapsed / m_travelTime);
			}

			if (m_elapsed >= m_travelTime)
			{
				m_isTravelling = false;
				if (ParticleReachedTarget != null)
				{
					ParticleReachedTarget();
				}
			}
		}
	}
}
