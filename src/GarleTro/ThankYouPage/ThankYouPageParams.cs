/*
 * Carries the page address and the optional extension id that ThankYouPageHandler rewrites and
 * opens.
 */
namespace GarleTro.ThankYouPage
{
    public class ThankYouPageParams
    {
        public string Url { get; set; }
        public string ExtensionId { get; set; }
    }
}
