using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Paints random bubbles that take a color other than the one the given random paintable's
	/// randomizer picks, once per level or for each bubble.
	/// </summary>
	public class RandomComplementBubblePaintable : BubblePaintable
	{
		[SerializeField]
		private RandomBubblePaintable m_randomBubblePaintable;

		public RandomComplementMethod randomComplementMethod;

		public ColorRandomizer colorRandomizer { get { return m_randomBubblePaintable.colorRandomizer; } }

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			ColoredBubbleBase bubble = GetBubble(levelEditor) as ColoredBubbleBase;
			if (bubble == null)
			{
				return;
			}

			bubble.isRandomizable = true;
			bubble.colorRandomizer = colorRandomizer;
			bubble.randomType = colorRandomizer.randomType;
			bubble.isRandomComplement = true;
			bubble.randomComplementMethod = randomComplementMethod;
			bubble.Normalize();
			SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
