using HutongGames.PlayMaker;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Base of the gameplay state machine's actions; the machine sits on the bubble shooter.
	/// </summary>
	public abstract class BubbleShooterAction : FsmStateAction
	{
		private BubbleShooter m_bubbleShooter;

		protected BubbleShooter bubbleShooter
		{
			get
			{
				if (m_bubbleShooter == null && Owner != null)
				{
					m_bubbleShooter = Owner.GetComponent<BubbleShooter>();
				}
				return m_bubbleShooter;
			}
		}
	}
}
