/*
 * Holds the two onboarding flags, LongFlow and HighlightedApp, as a plain settable data object.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
  public class OnBoardingInformation
  {
    public bool LongFlow { get; set; }
    public bool HighlightedApp { get; set; }
  }
}
