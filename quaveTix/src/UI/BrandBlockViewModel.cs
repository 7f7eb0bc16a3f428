/*
 * Exposes a connectivity label, "Online" or "Offline", read once from the base view model's
 * IsOnline at construction and not updated afterward.
 */
using Xamarin.Forms;

namespace quaveTix.UI
{
    public class BrandBlockViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;

        public BrandBlockViewModel(INavigation navigation)
        {
            _navigation = navigation;
            ConnectivityColor = IsOnline ? "Online" : "Offline";
        }

        public string ConnectivityColor { get; set; }
    }
}
