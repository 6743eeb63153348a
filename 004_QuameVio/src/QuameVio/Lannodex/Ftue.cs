using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// One tutorial, as the Resources file FtueData lists it: when it opens (the condition and its
	/// parameter: a turn, a parent tutorial's name or a bubble count), what closes it, its popup, the
	/// inputs it allows, and the level (-1 for any), obstacle and cohorts it is for. shown and
	/// shownCount are kept while the game runs.
	/// </summary>
	public class Ftue
	{
		public enum OpenCondition
		{
			START,
			TURN,
			FOLLOWUP,
			FREEZE,
			SUPER_FULL,
			LOW_BUBBLES,
			MORE_BUBBLES_INGAME_SHOWN,
			SECOND_CHANCE,
			SUPER_ACTIVATED
		}

		public enum CloseCondition
		{
			TAP,
			ACTION,
			FIRST_ACTION,
			TURN_END,
			TIMEOUT,
			SUPER_FULL,
			TAP_SUPER,
			MOREBUBBLESTOGGLE,
			STARSHOWERTOGGLE,
			SUPERFILLTOGGLE
		}

		public string name;
		public int levelNumber;
		public List<string> ftueCohort = new List<string>();
		public int obstacleId;
		public OpenCondition openCondition;
		public string openConditionParam;
		public List<CloseCondition> closeConditions = new List<CloseCondition>();
		public string prefabName;
		public string addBooster;
		public InputLocker.Inputs[] allowedInputs = new InputLocker.Inputs[0];
		public bool saveCompleteImmediately;
		public bool shown;
		public int shownCount;
	}
}
