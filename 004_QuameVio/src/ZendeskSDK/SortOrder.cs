/*
 * Sort direction; Ascending is 0 and the default.
 */
using UnityEngine;

namespace ZendeskSDK
{
	public enum SortOrder
	{
		Ascending,
		Descending
	}
}
