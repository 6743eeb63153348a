using UnityEngine;

namespace QuameVio.Lannodex
{
	// Quest events
	public enum PapaQuestEventTrigger { STARTED, PAYWIN, WIN, FAIL, EXTEND }
}
