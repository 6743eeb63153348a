namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// IGridCell is implemented by any class that will exist on our grid.
    /// </summary>
    public interface IGridCell
    {
        /// <summary>
        /// Only Position is a VectorHex. col, row and layer are plain ints with no range given
        /// here.
        /// </summary>
        VectorHex Position { get; }

        /// <summary>
        /// Column of our grid's cell.
        /// </summary>
        int col { get; set; }

        /// <summary>
        /// Row of our grid's cell.
        /// </summary>
        int row { get; set; }

        int layer { get; }
    }
}
