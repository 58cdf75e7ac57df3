// Stand-in for Plugin.MtAdmob's banner view. The ad service is not rebuilt here: the view
// keeps its ad unit id and shows no ad.
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        public string AdsId { get; set; }
    }
}
