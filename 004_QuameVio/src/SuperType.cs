/// <summary>
/// String constants naming each super bubble kind.
/// </summary>
public class SuperType{
	public const string none="None";
	public const string north="North";
	public const string bomb="Bomb";
	public const string vSplit="V Split";
	public const string bounce="Bounce";
}
