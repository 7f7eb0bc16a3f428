/*
 * Shows a privacy notice in a web view each time the page appears, reading a login label and
 * falling back to a localized message when the label is blank. Text that already starts with a
 * doctype or html tag is shown as is, and any other text is wrapped in a minimal HTML document
 * titled with the localized page name. Both constructors only build the page, optionally adding a
 * Close toolbar item that pops the modal navigation stack.
 */
using System;
using LocalizationPortableLib;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Login.PrivacyProtection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyProtectionPage : ContentPage
    {
        private const string HTML_DOCTYPE_TAG =
            "<!DOCTYPE html>";  // Usage with case sensitive comparisons because xhtml is case sensitive

        private const string HTML_PLAIN_TAG =
            "<html>";           // Usage with case sensitive comparisons because xhtml is case sensitive

        private const string HTML_END_TAG =
            "</html>";

        public PrivacyProtectionPage()
        {
            Init(false);
        }

        public PrivacyProtectionPage(bool showCloseButton = false)
        {
            Init(showCloseButton);
        }

        void Init(bool showCloseButton = false)
        {
            InitializeComponent();

            Title = Localize.GetString("privacy_protection");

            if (showCloseButton)
            {
                this.ToolbarItems.Add(new ToolbarItem
                {
                    Text = Localize.GetString("Close"),
                    Command = new Command(async () => { await Navigation.PopModalAsync(); })
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The source is rebuilt and the label re-read on every appearance, so a changed label
            // shows the next time the page appears.
            var webViewSource = new HtmlWebViewSource();
            var legalNoticeText =
                LabelManager.Instance.GetLabel<RLoginLabels>("login_LegalNoticeDesc", true);
            if (!String.IsNullOrWhiteSpace(legalNoticeText))
            {
                // "Hello" becomes "<html><head><title>…</title></head><body>Hello</body></html>",
                // while "<html><body>x</body></html>" is passed through unchanged.
                webViewSource.Html = IsHtmlString(legalNoticeText) ? legalNoticeText : AddHtmlContainer(legalNoticeText);
                webViewPrivayProtection.Source = webViewSource;
            }
            else
            {
                webViewSource.Html = AddHtmlContainer(Localize.GetString("privacy_protection_no_text_found"));
                webViewPrivayProtection.Source = webViewSource;
            }
        }

        private bool IsHtmlString(string privacyString)
        {
            // The match is ordinal and does not trim, so "<HTML>" or " <html>" is not detected and
            // gets wrapped inside a second html element.
            if (privacyString.StartsWith(HTML_DOCTYPE_TAG, StringComparison.Ordinal) ||
                privacyString.StartsWith(HTML_PLAIN_TAG, StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        private string AddHtmlContainer(string privacyTextWithoutHtml)
        {
            // The text is inserted without escaping, so any markup it contains is rendered as
            // HTML.
            return "<html>"
                + "<head>"
                + "<title>" + Localize.GetString("privacy_protection") + "</title>"
                + "</head>"
                + "<body>" 
                + privacyTextWithoutHtml
                + "</body>"
                + "</html>";
        }
    }
}
