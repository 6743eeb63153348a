using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Yield on it until the character's animated model is loaded; anim then holds it.
	/// </summary>
	public class AnimationResourceRequest : CustomYieldInstruction
	{
		public CollectNpcAnimController anim { get; private set; }

		public bool isDone { get; private set; }

		public override bool keepWaiting { get { return !isDone; } }

		internal void Complete(CollectNpcAnimController loadedAnim)
		{
			anim = loadedAnim;
			isDone = true;
		}
	}
}
