/*
 * On Start, asks the shared ABTesting instance to load and refresh bubble counts.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class ABTestingCheck : MonoBehaviour
	{
		void Start()
        {
			ABTesting.Instance.CheckCdnForUpdatedBubbleCounts();
		}
	}
}
