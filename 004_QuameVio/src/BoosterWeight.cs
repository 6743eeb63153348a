/// <summary>
/// Booster weight is used for selecting booster properties from a database.
/// </summary>
public class BoosterWeight 
{
    /// <summary>
    /// The booster this entry stands for.
    /// </summary>
    public BoosterType boosterType;

    /// <summary>
    /// The weight given to this booster type.
    /// </summary>
    public float weight;

    public BoosterWeight(BoosterType boosterType, float weight)
    {
        this.boosterType = boosterType;
        this.weight = weight;
    }

}
