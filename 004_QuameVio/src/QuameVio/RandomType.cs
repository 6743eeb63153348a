namespace QuameVio
{
	/// <summary>
	/// Names a level's color randomizer; bubbles with the same type share one randomizer.
	/// </summary>
	public enum RandomType
	{
		r1, r2, r3, r4, r5, r6, r7, r8, r9, r10, r11, r12, r13, r14, r15
	}
}
