/*
 * Names an idle animation clip together with an integer selection weight.
 */
using System;

namespace QuameVio.Lannodex
{
	[Serializable]
	public struct IdleClip
	{
		public string name;
		public int weight;
	}
}
