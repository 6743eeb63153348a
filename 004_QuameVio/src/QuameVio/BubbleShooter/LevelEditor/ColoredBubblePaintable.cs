namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Paints colored bubbles of one fixed color.
	/// </summary>
	public class ColoredBubblePaintable : BubblePaintable
	{
		public BubbleColorMask color;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = GetBubble(levelEditor);
			// Without a bubble the cell is left unchanged.
			if (bubble == null)
			{
				return;
			}

			ColoredBubbleBase coloredBubble = bubble as ColoredBubbleBase;
			if (coloredBubble != null)
			{
				// A painted color is fixed, so the bubble is no longer marked randomizable.
				coloredBubble.isRandomizable = false;
			}

			bubble.bubbleColorMask = color;
			SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
