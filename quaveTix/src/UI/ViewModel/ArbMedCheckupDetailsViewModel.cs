/*
 * Loads one check-up overview from the local database by id at construction. It exposes the title
 * and the description, with the description wrapped as HTML for a web view.
 */
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// One occupational medical check-up with its HTML description.
    /// </summary>
    public class ArbMedCheckupDetailsViewModel : BaseViewModel
    {
        /// <param name="checkupId">The server id of the check-up.</param>
        public ArbMedCheckupDetailsViewModel(int checkupId)
        {
            // Scans all stored overviews for the first one whose Id matches. If none matches,
            // RArbMedCheckup is null and Title is empty.
            RArbMedCheckup = DBManager.GetInstance().All<RArbMedCheckupOverview>().FirstOrDefault(checkup => checkup.Id == checkupId);
            // Falls back to an empty string when the check-up or its description is missing, so
            // the web view source never holds null Html.
            WebViewSource = new HtmlWebViewSource { Html = RArbMedCheckup?.Description ?? string.Empty };
        }

        public RArbMedCheckupOverview RArbMedCheckup { get; }

        public HtmlWebViewSource WebViewSource { get; }

        public string Title => RArbMedCheckup?.Title ?? string.Empty;

        public string LabelTitle => Localize.GetString("common_label_title");

        public string LabelDescription => Localize.GetString("common_label_description");

        public Color LabelColor => Colors.InputFieldLabelColor;
    }
}
