/*
 * Pooled object with spawn and despawn hooks, its prefab, and whether it stays in the pool.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public interface IPoolable
    {
        bool shouldPersistInPool { get; }
        GameObject prefab { get; set; }
        GameObject gameObject { get; }
        void OnSpawn();
        void OnDespawn();
    }
}
