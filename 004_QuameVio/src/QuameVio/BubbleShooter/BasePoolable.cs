using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A pooled object; PoolManager calls OnSpawn when it hands the object out and OnDespawn when it
	/// takes it back.
	/// </summary>
	public class BasePoolable : MonoBehaviour, IPoolable
	{
		public virtual bool shouldPersistInPool { get { return false; } }

		public GameObject prefab { get; set; }

		public virtual void OnSpawn()
		{
		}

		public virtual void OnDespawn()
		{
		}
	}
}
