/*
 * Extension methods invoke an Action with zero, one or two arguments while shielding the caller. A
 * null delegate returns early, and any exception the delegate throws is caught and logged through
 * LogIt.Error instead of propagating.
 */
using System;

public static class ActionExtensions
{
    public static void Dispatch(this Action actionToDispatch)
    {
        if (actionToDispatch == null)
        {
            LogIt.Error(nameof(ActionExtensions), "null actionToDispatch");
            return;
        }
        
        // After logging, the exception is swallowed, so the caller carries on as if the call
        // succeeded.
        try
        {
            actionToDispatch();
        }
        catch (Exception e)
        {
            LogIt.Error(nameof(ActionExtensions), $"Received {e}: {e.Message}");
        }
    }
    
    public static void Dispatch<T>(this Action<T> actionToDispatch, T arg)
    {
        if (actionToDispatch == null)
        {
            // Unlike the other two overloads, this one returns on a null delegate without logging
            // anything.
            return;
        }
        
        try
        {
            actionToDispatch(arg);
        }
        catch (Exception e)
        {
            LogIt.Error(nameof(ActionExtensions), $"Received {e}: {e.Message}");
        }
    }
    
    public static void Dispatch<T1, T2>(this Action<T1, T2> actionToDispatch, T1 arg1, T2 arg2)
    {
        if (actionToDispatch == null)
        {
            LogIt.Error(nameof(ActionExtensions), "null actionToDispatch");
            return;
        }
        
        try
        {
            actionToDispatch(arg1, arg2);
        }
        catch (Exception e)
        {
            LogIt.Error(nameof(ActionExtensions), $"Received {e}: {e.Message}");
        }
    }
}
