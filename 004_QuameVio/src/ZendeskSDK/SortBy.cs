/*
 * Fields an article or section list can be sorted on.
 */
using UnityEngine;

namespace ZendeskSDK
{
	public enum SortBy
	{
		Position,
		Title,
		CreatedAt,
		UpdatedAt
	}
}
