/*
 * Collection view model contract that adds events for a background change and for fades to and
 * from black, each passing an Action.
 */
using System;

public interface ICollectionViewModel : QuameVio.Windowing.IViewModel
{
	event Action<string, bool, Action> NewBackgroundAction;
	event Action<Action> FadeToBlackRequested;
	event Action<Action> FadeFromBlackRequested;
}
