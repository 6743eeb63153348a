/*
 * Single-method hook that an object implements to be told it was shot.
 */
using UnityEngine;

namespace QuameVio.Lannodex {
	public interface INotifyWhenShot {
		void NotifyShot();
	}
}
