/*
 * Displays a stored safety pass PDF and lets the user share it. The constructor looks up the
 * safety ID card in the local database to show its name, then builds three caption/value rows: the
 * name, the file path and a page count label that starts empty. Each time the page appears, it
 * checks that the file still exists and counts the PDF page objects on a background task before
 * writing the count into that label. The share toolbar item checks the file again and hands it to
 * the platform share sheet.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Models.SafetyPass;
using quaveTix.UI.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Cockpit
{
    /// <summary>
    /// Shows a generated safety pass PDF: whose pass it is, where the file lies and how many pages
    /// it has; the toolbar shares the file.
    /// </summary>
    public class SafetyPassDisplayPage : SEContentPage
    {
        /// <summary>
        /// A page object of the PDF, not the page tree ("/Type /Pages").
        /// </summary>
        private static readonly Regex PdfPageObject = new Regex(@"/Type\s*/Page(?![A-Za-z])", RegexOptions.Compiled);

        private readonly string _filePath;
        /// <summary>
        /// Created empty in the constructor; only OnAppearing fills or clears it, so it shows
        /// nothing until the count has finished.
        /// </summary>
        private readonly Label _labelPageCount;

        public SafetyPassDisplayPage(string filePath, string safetyIdCardObjectId) : base(false, false)
        {
            _filePath = filePath;
            Title = Localize.GetString("safety_pass_pdf_header_safety_pass");

            // Find may return no card; the null-conditional below then shows an empty name instead
            // of failing.
            var safetyIdCard = DBManager.GetInstance().Find<RSafetyIdCard>(safetyIdCardObjectId);
            _labelPageCount = new Label();

            // The icon name depends on the platform, so iOS shows its own share glyph.
            var shareItem = new ToolbarItem
            {
                AutomationId = "share",
                IconImageSource = Device.RuntimePlatform == Device.iOS ? "outline_ios_share_white_24pt" : "outline_share_white_24"
            };
            shareItem.Clicked += OnShareClicked;
            ToolbarItems.Add(shareItem);

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 15,
                    Spacing = 15,
                    Children =
                    {
                        CreateRow(Localize.GetString("safety_pass_pdf_header_name"), new Label { Text = safetyIdCard?.Name ?? string.Empty }),
                        CreateRow(Localize.GetString("common_label_file"), new Label { Text = _filePath, LineBreakMode = LineBreakMode.CharacterWrap }),
                        CreateRow(Localize.GetString("instruction_overview_page_pages_count_label"), _labelPageCount)
                    }
                }
            };
        }

        private static View CreateRow(string caption, Label value)
        {
            return new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new Label
                    {
                        Text = caption,
                        FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                        TextColor = Color.SlateGray
                    },
                    value
                }
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A missing file leaves the count empty and shows a toast instead of reading anything.
            if (!File.Exists(_filePath))
            {
                _labelPageCount.Text = string.Empty;
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("attachments_overview_page_file_not_found"));
                return;
            }

            try
            {
                // The whole file is read and scanned off the UI thread; the await resumes on the
                // UI thread, so the label can be set directly afterwards.
                var pageCount = await Task.Run(() => CountPages(_filePath));
                _labelPageCount.Text = pageCount.ToString();
            }
            catch (Exception ex)
            {
                // Read or match errors are only logged and the count is cleared; nothing escapes
                // this async void handler.
                Logger.WriteLine($"SafetyPassDisplayPage: {ex.Message}");
                _labelPageCount.Text = string.Empty;
            }
        }

        /// <summary>
        /// Counts the page objects in the file; the object dictionaries of a PDF are plain text
        /// even where the page contents are compressed.
        /// </summary>
        private static int CountPages(string filePath)
        {
            // ASCII decoding maps every byte above 127 to '?', so binary stream data cannot form
            // false matches but keeps the plain text keys readable.
            var content = Encoding.ASCII.GetString(File.ReadAllBytes(filePath));
            // The lookahead in PdfPageObject rejects /Pages and longer names such as /PageLabels,
            // so a three-page file with one page tree yields 3, not 4.
            return PdfPageObject.Matches(content).Count;
        }

        private async void OnShareClicked(object sender, EventArgs eventArgs)
        {
            // The file is checked again because it may have been removed after the page appeared.
            if (!File.Exists(_filePath))
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("attachments_overview_page_file_not_found"));
                return;
            }

            // The page title is reused as the share sheet title.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = Title,
                File = new ShareFile(_filePath)
            });
        }
    }
}
