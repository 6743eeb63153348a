/*
 * Cell position as a VectorHex plus column and row; layer is read-only.
 */
namespace QuameVio.BubbleShooter
{
	public interface IGridCell
	{
		VectorHex Position
		{
			get; set;
		}

		int col
		{
			get; set;
		}

		int row
		{
			get; set;
		}

		int layer
		{
			get;
		}
	}
}
