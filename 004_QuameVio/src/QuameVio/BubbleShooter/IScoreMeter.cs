/*
 * Meter fill amount plus three float fill marks, one for each star.
 */
namespace QuameVio.BubbleShooter
{
  public interface IScoreMeter
  {
    float star1Fill { get; set; }
    float star2Fill { get; set; }
    float star3Fill { get; set; }

    float fillAmount { get; set; }
  }
}
