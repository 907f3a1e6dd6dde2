/*
 * Contract for showing an interstitial ad and returning a bool result.
 */
using Xamarin.Forms;

namespace Ads
{
    public interface IAdInterstitial
    {
        bool ShowAd();
    }
}
