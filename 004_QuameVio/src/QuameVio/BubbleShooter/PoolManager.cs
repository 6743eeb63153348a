using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Reuses instances of prefabs: GetInstance takes a pooled instance (or makes one) and calls
	/// OnSpawn on its IPoolable components; PoolObject calls OnDespawn and deactivates it. Objects
	/// the pool did not make are destroyed instead.
	/// </summary>
	public static class PoolManager
	{
		/// <summary>
		/// Pools are keyed by prefab.
		/// </summary>
		private static readonly Dictionary<GameObject, Stack<GameObject>> s_pools = new Dictionary<GameObject, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, GameObject> s_prefabOfInstance = new Dictionary<GameObject, GameObject>();
		/// <summary>
		/// Instances currently sitting in a pool; a second PoolObject on one is ignored.
		/// </summary>
		private static readonly HashSet<GameObject> s_pooledInstances = new HashSet<GameObject>();
		private static Transform s_sceneRoot;
		private static Transform s_persistentRoot;

		public static GameObject GetInstance(GameObject prefab)
		{
			if (prefab == null)
			{
				LogIt.Error("PoolManager", "GetInstance received a null prefab.");
				return null;
			}

			GameObject instance = null;
			Stack<GameObject> pool;
			if (s_pools.TryGetValue(prefab, out pool))
			{
				// Instances destroyed with their scene are skipped.
				while (instance == null && pool.Count > 0)
				{
					instance = pool.Pop();
					// Taken out of the set even when the instance was destroyed.
					s_pooledInstances.Remove(instance);
				}
			}

			if (instance == null)
			{
				instance = CreateInstance(prefab);
			}

			// Detached from the pool root so it does not live under it while in use.
			instance.transform.SetParent(null, false);
			// Activated before OnSpawn runs.
			instance.SetActive(true);
			foreach (IPoolable poolable in instance.GetComponents<IPoolable>())
			{
				poolable.prefab = prefab;
				poolable.OnSpawn();
			}
			return instance;
		}

		public static void PoolObject(IPoolable poolable)
		{
			if (poolable != null)
			{
				PoolObject(poolable.gameObject);
			}
		}

		public static void PoolObject(GameObject instance)
		{
			if (instance == null || s_pooledInstances.Contains(instance))
			{
				return;
			}

			bool persist = false;
			foreach (IPoolable poolable in instance.GetComponents<IPoolable>())
			{
				poolable.OnDespawn();
				// The instance goes to the persistent root if any of its components asks for it.
				persist |= poolable.shouldPersistInPool;
			}

			GameObject prefab;
			// OnDespawn has already run when an unknown instance is destroyed.
			if (!s_prefabOfInstance.TryGetValue(instance, out prefab) || prefab == null)
			{
				s_prefabOfInstance.Remove(instance);
				Object.Destroy(instance);
				return;
			}

			Store(prefab, instance, persist);
		}

		/// <summary>
		/// Fills the pool of prefab with count new, inactive instances.
		/// </summary>
		public static void PreloadObjects(GameObject prefab, int count)
		{
			// A null prefab or a count of 0 or less does nothing.
			for (int i = 0; i < count && prefab != null; i++)
			{
				Store(prefab, CreateInstance(prefab), false);
			}
		}

		private static GameObject CreateInstance(GameObject prefab)
		{
			GameObject instance = Object.Instantiate(prefab);
			// Uses the prefab's name instead of Unity's "(Clone)" name.
			instance.name = prefab.name;
			// Recorded so PoolObject can send the instance back to this prefab's pool.
			s_prefabOfInstance[instance] = prefab;
			return instance;
		}

		private static void Store(GameObject prefab, GameObject instance, bool persist)
		{
			// Deactivated before moving under the pool root.
			instance.SetActive(false);
			instance.transform.SetParent(GetRoot(persist), false);

			Stack<GameObject> pool;
			if (!s_pools.TryGetValue(prefab, out pool))
			{
				pool = new Stack<GameObject>();
				s_pools.Add(prefab, pool);
			}
			pool.Push(instance);
			s_pooledInstances.Add(instance);
		}

		private static Transform GetRoot(bool persist)
		{
			if (persist)
			{
				// This root survives scene loads. The scene root is destroyed with its scene,
				// along with the instances under it.
				if (s_persistentRoot == null)
				{
					s_persistentRoot = new GameObject("PoolManager (persistent)").transform;
					Object.DontDestroyOnLoad(s_persistentRoot.gameObject);
				}
				return s_persistentRoot;
			}

			// Unity's null check is true after the scene is unloaded, so a new root is made.
			if (s_sceneRoot == null)
			{
				s_sceneRoot = new GameObject("PoolManager").transform;
			}
			return s_sceneRoot;
		}
	}
}
