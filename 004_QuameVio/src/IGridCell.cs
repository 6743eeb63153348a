/// <summary>
/// Contract for a grid cell with a writable row and column and a read-only layer.
/// </summary>
public interface IGridCell {
	int row { get; set; }
	int col { get; set; }


	int layer { get; }
}
