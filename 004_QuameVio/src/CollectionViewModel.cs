using System;
using System.Collections;
using QuameVio.Windowing;

/// <summary>
/// Asks the bound CollectionView to fade to or from black and to swap the location background.
/// The routines end when the view reports the work done, and at once when no view is bound.
/// </summary>
public class CollectionViewModel : MonoViewModel, ICollectionViewModel
{
	public event Action<string, bool, Action> NewBackgroundAction;
	public event Action<Action> FadeToBlackRequested;
	public event Action<Action> FadeFromBlackRequested;

	public IEnumerator FadeToBlackRoutine()
	{
		return WaitFor(FadeToBlackRequested);
	}

	public IEnumerator FadeFromBlackRoutine()
	{
		return WaitFor(FadeFromBlackRequested);
	}

	public IEnumerator ChangeBackgroundRoutine(string locationId)
	{
		return WaitFor(NewBackgroundAction == null ? null : (Action<Action>)(done => NewBackgroundAction(locationId, false, done)));
	}

	/// <summary>
	/// Swaps the background within this frame.
	/// </summary>
	public void ChangeBackground(string locationId)
	{
		if (NewBackgroundAction != null)
		{
			NewBackgroundAction(locationId, true, null);
		}
	}

	private static IEnumerator WaitFor(Action<Action> request)
	{
		if (request == null)
		{
			yield break;
		}

		bool done = false;
		request(() => done = true);
		while (!done)
		{
			yield return null;
		}
	}
}
