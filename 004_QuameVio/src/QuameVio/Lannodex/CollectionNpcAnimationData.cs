using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// How a character's animated model is built.
	/// </summary>
	[Serializable]
	public class CollectionNpcAnimationData
	{
		public ModelData modelData;
	}
}
