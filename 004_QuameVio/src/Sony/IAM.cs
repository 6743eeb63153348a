using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sony {
	/// <summary>
	/// Static entry point for in-app messages. Only one dismiss callback is kept, and each new
	/// Request replaces the one before it.
	/// </summary>
	public class IAM : MonoBehaviour{

		static Action<bool> onInAppMessageDismissed = default;
		static IAM instance = default;

		SwrveComponent swrveComp = default;

		public static IAMState InAppMessageStatus = default;
		public static string lastRequestor = default;//to give a rough idea of what requested the last IAM if coming up NULL

		public void Init() {
			if (instance != null)
				return;
			instance = this;
		}

		public static void Request(string trigger, Dictionary<string, string> payload = null, Action<bool> onDismissed = null, string requestor = null) {
			lastRequestor = requestor;
			onInAppMessageDismissed = onDismissed;
			InAppMessageStatus = IAMState.CHECKING;

			try {
				SwrveComponent.Instance.SDK.NamedEvent(trigger, payload);
			} catch (System.NullReferenceException) {
				LogIt.Error("IAM", "SwrveComponent.Instance.SDK.NamedEvent caused a NullReferenceException");
			}

			// Init must have run first, because instance is used here.
			instance.StartCoroutine(instance.Timeout());
		}

		/// <summary>
		/// If no message shows within four frames, the request counts as no message and is
		/// dismissed.
		/// </summary>
		IEnumerator Timeout() {
			yield return null;
			yield return null;
			yield return null;
			yield return null;

			if (InAppMessageStatus != IAMState.DISPLAYED) {
				Dismiss();
			}
		}

		public static void Dismiss() {
			instance.StartCoroutine(instance.DismissCR());
		}

		/// <summary>
		/// The status goes back to IDLE, then the callback runs at most once and is told whether the
		/// message was displayed, so it may start a new request.
		/// </summary>
		IEnumerator DismissCR() {
			yield return null;

			Action<bool> callback = onInAppMessageDismissed;
			bool displayed = InAppMessageStatus == IAMState.DISPLAYED;
			onInAppMessageDismissed = null;
			InAppMessageStatus = IAMState.IDLE;
			if (callback != null) {
				callback(displayed);
			}
		}
	}
}
