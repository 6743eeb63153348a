/// <summary>
/// Value record of one item's quantity before and after a change, measured against a total.
/// </summary>
public struct ItemProgress {

	public string stringId;
	public int beforeQuantity;
	public int afterQuantity;
	public int totalQuantity;
}
