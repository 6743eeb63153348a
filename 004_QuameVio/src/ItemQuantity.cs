/// <summary>
/// Pairs an item id with a count. Ingredient units are listed below.
/// </summary>
public struct ItemQuantity
{
    public string itemId;
    public int quantity;
}

public enum IngredientUnit
{
    Spoon,
    Cup,
    Bowl,
    Piece
}
