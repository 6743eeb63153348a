namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Paints colored bubbles whose color the level's randomizer picks when the level is played;
	/// the editor gives each of these paintables one of the level's randomizers.
	/// </summary>
	public class RandomBubblePaintable : BubblePaintable
	{
		public ColorRandomizer colorRandomizer { get; private set; }

		public void Init(ColorRandomizer randomizer)
		{
			colorRandomizer = randomizer;
		}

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
			bubble.isRandomComplement = false;
			bubble.Normalize();
			SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
