/*
 * Shows a blocking image behind an in-app message popup and, when a popup is passed in, dismisses
 * that popup after five seconds. The static Enable and Disable act on whichever IAMBlocker ran
 * Awake last, and they log and return if there is none or its image is unset. The timer and
 * ForceDismissIAM share the popup and coroutine fields and clear each one after use.
 */
using UnityEngine;
using UnityEngine.UI;
using SwrveUnity.Messaging;
using System.Collections;

/// <summary>
/// Prevents click throughs on popups with IAM messages. Also holds a SwrvePopup reference
/// and the coroutine to auto dismiss it.
/// </summary>
public class IAMBlocker : MonoBehaviour
{
	[SerializeField]
	private Image blockerImage;

	private SwrveMessageFormat iamPopup;
	private Coroutine autoDismissCoroutine;

	private static IAMBlocker instance;

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	public static void Enable(SwrveMessageFormat iamPopup = null)
	{
		if (instance == null)
		{
			LogIt.Error("InputBlocker", "Enable null instance");
			return;
		}
		if (instance.blockerImage == null)
		{
			LogIt.Error("InputBlocker", "Enable null blockerImage");
			return;
		}
		instance.blockerImage.enabled = true;

		instance.iamPopup = iamPopup;
		instance.StartAutoDismissPopup();
	}

	public static void Disable()
	{
		if (instance == null)
		{
			LogIt.Error("InputBlocker", "Disable null instance");
			return;
		}
		if (instance.blockerImage == null)
		{
			LogIt.Error("InputBlocker", "Disable null blockerImage");
			return;
		}
		instance.blockerImage.enabled = false;

		// Clearing the reference does not stop the timer, so a timer that fires later finds null
		// and dismisses nothing.
		instance.iamPopup = null;
	}

	#region IAM Auto Dismiss
	public void StartAutoDismissPopup()
	{
		if (iamPopup != null)
		{
			autoDismissCoroutine = StartCoroutine(AutoDismissCoroutine());
		}
	}

	IEnumerator AutoDismissCoroutine()
	{
		yield return new WaitForSeconds(5f);
		autoDismissCoroutine = null;
		ForceDismissIAM();
	}

	public void ForceDismissIAM()
	{
		if (autoDismissCoroutine != null)
		{
			StopCoroutine(autoDismissCoroutine);
			autoDismissCoroutine = null;
		}

		if (iamPopup != null)
		{
			iamPopup.Dismiss();
			iamPopup = null;
		}
	}
	#endregion
}
