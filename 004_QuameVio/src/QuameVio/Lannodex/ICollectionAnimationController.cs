/*
 * Minimal surface for a collection animation: tint, transform access and sorting layer.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public interface ICollectionAnimationController
	{
		void SetColor(Color _color);
		Transform transform { get; }
		void SetSortingLayer (string sortingLayer);
	}
}
