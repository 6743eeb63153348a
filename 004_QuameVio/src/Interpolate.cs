using UnityEngine;

/// <summary>
/// Easing functions: each returns start plus a share of distance for elapsedTime out of duration,
/// reaching start + distance when elapsedTime reaches duration (later times are held there).
/// </summary>
public static class Interpolate
{
	private static float Progress(float elapsedTime, float duration)
	{
		return duration <= 0f ? 1f : Mathf.Clamp01(elapsedTime / duration);
	}

	public static float Linear(float start, float distance, float elapsedTime, float duration)
	{
		return start + distance * Progress(elapsedTime, duration);
	}

	public static float EaseInQuad(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return start + distance * t * t;
	}

	public static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return start + distance * t * (2f - t);
	}

	public static float EaseInCubic(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return start + distance * t * t * t;
	}

	public static float EaseOutCubic(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration) - 1f;
		return start + distance * (t * t * t + 1f);
	}

	public static float EaseInExpo(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return start + distance * (t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f)));
	}

	public static float EaseOutExpo(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return start + distance * (t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t));
	}

	public static float EaseOutSine(float start, float distance, float elapsedTime, float duration)
	{
		return start + distance * Mathf.Sin(Progress(elapsedTime, duration) * Mathf.PI / 2f);
	}

	public static float EaseInOutSine(float start, float distance, float elapsedTime, float duration)
	{
		return start + distance * (1f - Mathf.Cos(Progress(elapsedTime, duration) * Mathf.PI)) / 2f;
	}
}
