/*
 * Xamarin.Forms view with no behaviour of its own beyond a settable Size taken from the Sizes
 * enum.
 */
using Xamarin.Forms;

namespace Ads
{
    public class AdBanner : View
    {
        public enum Sizes
        {
            Standardbanner,
            DetailsSeitenBanner,
            TagDetailsBanner,
            LargeBanner,
            MediumRectangle,
            FullBanner,
            Leaderboard,
            SmartBannerPortrait
        }

        public Sizes Size { get; set; }
    }

}
