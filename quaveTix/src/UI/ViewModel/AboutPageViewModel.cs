using System;
using System.Threading.Tasks;
using System.Windows.Input;
using quaveTix.Core;
using quaveTix.Interfaces;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// About page: app version and build; the cells report their tap to the page with the cell's
    /// name ("website", "privacyProtection", "imprint", "legal").
    /// </summary>
    public class AboutPageViewModel : BaseViewModel
    {
        private const string CELL_WEBSITE = "website";
        private const string CELL_PRIVACY_PROTECTION = "privacyProtection";
        private const string CELL_IMPRINT = "imprint";
        private const string CELL_LEGAL = "legal";

        private readonly Func<string, Task> _cellTapped;

        private ICommand _websiteCellTappedCommand;
        private ICommand _privacyProtectionTappedCommand;
        private ICommand _imprintTappedCommand;
        private ICommand _legalCellTappedCommand;

        public AboutPageViewModel(Func<string, Task> cellTapped)
        {
            _cellTapped = cellTapped;
        }

        public string AppVersion => GlobalSettings.Instance.AppVersion;

        /// <summary>
        /// The build number of the app, e.g. "Build 345".
        /// </summary>
        public string CurrentSamVersion => $"Build {DependencyService.Get<IDeviceInformation>()?.GetSamBuildNo()}";

        public ICommand WebsiteCellTappedCommand =>
            _websiteCellTappedCommand ?? (_websiteCellTappedCommand = CreateCellCommand(CELL_WEBSITE));

        public ICommand PrivacyProtectionTappedCommand =>
            _privacyProtectionTappedCommand ?? (_privacyProtectionTappedCommand = CreateCellCommand(CELL_PRIVACY_PROTECTION));

        public ICommand ImprintTappedCommand =>
            _imprintTappedCommand ?? (_imprintTappedCommand = CreateCellCommand(CELL_IMPRINT));

        public ICommand LegalCellTappedCommand =>
            _legalCellTappedCommand ?? (_legalCellTappedCommand = CreateCellCommand(CELL_LEGAL));

        /// <summary>
        /// A tap is ignored while the previous one is still being handled, so a page is not pushed
        /// twice.
        /// </summary>
        private ICommand CreateCellCommand(string cell)
        {
            return new Command(async () =>
            {
                if (IsBusy || _cellTapped == null)
                {
                    return;
                }

                IsBusy = true;
                try
                {
                    await _cellTapped(cell);
                }
                catch (Exception e)
                {
                    Helper.Logger.WriteLine($"About page {cell}: {e.Message}");
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }
    }
}
