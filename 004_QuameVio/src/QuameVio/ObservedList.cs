using System;
using System.Collections.Generic;

namespace QuameVio
{
	/// <summary>
	/// A list that reports each element set through its indexer with the element's index.
	/// </summary>
	public class ObservedList<T> : List<T>
	{
		public event Action<int> Changed;

		public new T this[int index]
		{
			get { return base[index]; }
			set
			{
				base[index] = value;
				if (Changed != null)
				{
					Changed(index);
				}
			}
		}
	}
}
