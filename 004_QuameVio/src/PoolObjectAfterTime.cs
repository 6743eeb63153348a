/*
 * Each spawn starts a coroutine that waits m_timeToDestroy seconds of scaled time, then returns
 * this object to PoolManager.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

public class PoolObjectAfterTime : BasePoolable
{
	[SerializeField]
	private float m_timeToDestroy = 3f;

	public override void OnSpawn()
	{	
		StartCoroutine(PoolAfterDelay(m_timeToDestroy));
	}

	private IEnumerator PoolAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		PoolManager.PoolObject(this);
	}
}
