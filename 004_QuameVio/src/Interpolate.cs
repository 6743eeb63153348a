using UnityEngine;

/// <summary>
/// Easing curves: each gives the value at time t of a change from start by change over duration.
/// </summary>
public static class Interpolate
{
    public static float Linear(float start, float change, float t, float duration)
    {
        return change * t / duration + start;
    }

    public static float EaseInQuad(float start, float change, float t, float duration)
    {
        // t becomes the fraction 0..1 of the duration. A duration of 0 gives infinity or NaN.
        t /= duration;
        return change * t * t + start;
    }

    public static float EaseOutQuad(float start, float change, float t, float duration)
    {
        t /= duration;
        // At t = 0.5 this gives start + 0.75 × change. At t = 1 it gives start + change.
        return -change * t * (t - 2) + start;
    }

    public static float EaseInCubic(float start, float change, float t, float duration)
    {
        t /= duration;
        return change * t * t * t + start;
    }

    public static float EaseOutCubic(float start, float change, float t, float duration)
    {
        // t runs from -1 to 0, so the cube rises to 0 and the result ends at start + change.
        t = t / duration - 1;
        return change * (t * t * t + 1) + start;
    }

    public static float EaseInExpo(float start, float change, float t, float duration)
    {
        // At t = 0 this is start + change × 2^-10, not exactly start.
        return change * Mathf.Pow(2, 10 * (t / duration - 1)) + start;
    }

    public static float EaseOutExpo(float start, float change, float t, float duration)
    {
        // At t = duration this is start + change × (1 - 2^-10), not exactly the end.
        return change * (-Mathf.Pow(2, -10 * t / duration) + 1) + start;
    }

    public static float EaseOutSine(float start, float change, float t, float duration)
    {
        return change * Mathf.Sin(t / duration * (Mathf.PI / 2)) + start;
    }

    public static float EaseInOutSine(float start, float change, float t, float duration)
    {
        // Halfway through it gives start + change / 2.
        return -change / 2 * (Mathf.Cos(Mathf.PI * t / duration) - 1) + start;
    }
}
