/// <summary>
/// Reward chests, from the plainest to the rarest; the Hefty chests reward the challenge ranks.
/// </summary>
public enum ChestType
{
    None,
    Wood,
    Silver,
    Gold,
    Jeweled,
    Rainbow,
    Hefty1,
    Hefty2,
    Hefty3,
    SmurfInBubble
}
