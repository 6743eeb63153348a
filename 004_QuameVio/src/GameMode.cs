/// <summary>
/// Game modes numbered from 1, so the default value 0 matches no member.
/// </summary>
public enum GameMode
{
    PopBubbles = 1,
    RescueSmurf = 2,
    BossOnly = 3,
    BossWithNpc = 4

}
