/*
 * Gives placemat code access to the Transform of whatever it repositions.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public interface IPlacematRepositionable
	{
		Transform transform { get; }
	}
}
