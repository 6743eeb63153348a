using QuameVio.BubbleShooter;

/// <summary>
/// The tutorial panel shown over the berry harvest sequence.
/// </summary>
public class FtueSmurfberryHarvestAnimatorPopup : AnimatorPopup
{
}
