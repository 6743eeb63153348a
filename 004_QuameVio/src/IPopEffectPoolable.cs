/*
 * Declares a poolable effect that is given a target transform and has an EffectReachedTarget
 * event.
 */
using System;
using UnityEngine;

public interface IPopEffectPoolable
{
	event Action EffectReachedTarget;

	void InitTarget(Transform targetTransform);
}
