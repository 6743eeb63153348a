/*
 * When an animator state with this behaviour is entered, the configured trigger is fired on each
 * Animator in the entering Animator's hierarchy except the entering one itself.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	[SharedBetweenAnimators]
	public class TriggerChildrenAnimatorsOnState : StateMachineBehaviour
	{
		public string m_triggerName;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (animator == null || string.IsNullOrEmpty(m_triggerName))
			{
				LogIt.Error(this, "null animator or missing m_triggerName");
				return;
			}
			
			Animator[] otherAnimators = animator.GetComponentsInChildren<Animator>();
			if (otherAnimators == null)
				return;

			for (int i = 0; i < otherAnimators.Length; i++)
			{
				Animator anim = otherAnimators[i];
				// GetComponentsInChildren includes the Animator on the same GameObject, so it is
				// skipped here.
				if (anim == animator)
					continue;

				if (anim == null)
					continue;
				
				anim.SetTrigger(m_triggerName);
			}
		}
	}
}
