/*
 * Provides the bindable state of the page shown at the end of a survey: title, optional HTML end
 * text, localized button captions, visibility of the PDF print button and a platform-dependent top
 * padding. The constructor decides once whether end text exists and only then builds a web view
 * source from it, so WebViewSource stays null when the text is null or blank. Only
 * IsPrintPdfButtonVisible raises a change notification; the other settable properties do not
 * notify bound views when they change later.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using System;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Survey {
    public class SurveyEndPageViewModel : BaseViewModel {
        private HtmlWebViewSource webViewSource;
        private bool isPrintPdfButtonVisible;

        /// <summary>
        /// Three padding presets are chosen by InnerContainerPadding: the iOS default, iOS when
        /// DeviceInfoManager.IsIphoneX() is true, and every non-iOS platform.
        /// </summary>
        private readonly Thickness topPaddingDefault = new Thickness(0, 20, 0, 10);
        private readonly Thickness topPaddingIphoneX = new Thickness(0, 40, 0, 10);
        private readonly Thickness topPaddingAndroid = new Thickness(0, 0, 0, 0);

        public string DescriptionTextStandard { get { return Localize.GetString("survey_end_text"); } }

        public string SaveAndExitButtonText { get { return Localize.GetString("survey_save_and_exit_btn"); } }
        public string SaveAndPrintPdfButtonText { get { return Localize.GetString("survey_save_and_print_pdf_btn"); } }
        public string BackNavigationButtonText { get { return Localize.GetString("custom_navigate_back"); } }

        public bool HasEndText { get; set; }
        public HtmlWebViewSource WebViewSource { get { return webViewSource; } set { webViewSource = value; } }
        public string SurveyTitle { get; set; }
        public bool IsEndTextVisible { get; set; }
        public bool ShowLoadingView { get; set; }
        public bool IsPrintPdfButtonVisible {
            get { return isPrintPdfButtonVisible; }
            set {
                isPrintPdfButtonVisible = value;
                RaisePropertyChanged("IsPrintPdfButtonVisible");
            }
        }
        public Color LoadingViewColor { get { return Colors.SAM_CDC; } }
        public Thickness InnerContainerPadding {
            get {
                if (Device.RuntimePlatform == Device.iOS) {
                    return DeviceInfoManager.IsIphoneX() ? topPaddingIphoneX : topPaddingDefault;
                } else {
                    return topPaddingAndroid;
                }
            }
        }

        public SurveyEndPageViewModel(string surveyTitle, string endText, bool isPrintPdfButtonVisible) {
            SurveyTitle = surveyTitle;
            // Example: endText "<p>Thanks</p>" sets HasEndText true and becomes the HTML source;
            // "" or null leaves it false.
            HasEndText = !String.IsNullOrWhiteSpace(endText);
            if (HasEndText) {
                WebViewSource = new HtmlWebViewSource() { Html = endText };
            }
            IsPrintPdfButtonVisible = isPrintPdfButtonVisible;
        }
    }
}
