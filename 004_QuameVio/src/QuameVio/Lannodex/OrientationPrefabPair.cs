/*
 * Inspector pairing of a lily pad orientation with its prefab.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[Serializable]
	public struct OrientationPrefabPair
	{
		public LillyPadOrientation orientation;
		public GameObject prefab;
	}
}
