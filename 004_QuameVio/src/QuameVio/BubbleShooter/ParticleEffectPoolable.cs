using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A pooled particle effect; its particles are stopped and cleared when it goes back to the
	/// pool, so the next use starts clean.
	/// </summary>
	public class ParticleEffectPoolable : BasePoolable
	{
		public override void OnDespawn()
		{
			base.OnDespawn();
			foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
			{
				particles.Stop();
				particles.Clear();
			}
		}
	}
}
