/*
 * Keeps the state of the training execution page. The host creates it with the URL, the document
 * flag and three optional callbacks. It then wires the header actions through the Set methods;
 * each command stays null until its Set method has run. Every PageObject assignment raises its
 * notification at once and schedules UpdateFromPageObject on the main thread. That method pushes
 * comment and attachment availability, menu visibility, progress and page counter, the back button
 * and the time icon to the bindings and callbacks. The time-icon animation is started at most once
 * per instance. The static margins are for the page to choose from, and only the two defaults are
 * used here as starting values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// State of InstructionExecutionPageV2: the page data sent by the training web page, the
    /// header buttons and progress, the margins and the document overlay.
    /// </summary>
    public class InstructionExecutionViewModelV2 : BaseViewModel
    {
        public static readonly Thickness TopMarginDefault = new Thickness(0);
        public static readonly Thickness TopMarginIPad = new Thickness(0, 20, 0, 0);
        public static readonly Thickness MarginControlHeaderIphoneXPortrait = new Thickness(0, 44, 0, 0);
        public static readonly Thickness MarginControlHeaderIphoneXLandscape = new Thickness(44, 0, 44, 0);
        public static readonly Thickness WebViewMarginDefault = new Thickness(0);
        public static readonly Thickness MarginWebViewIphoneXPortrait = new Thickness(0, 0, 0, 34);
        public static readonly Thickness MarginWebViewIphoneXLandscape = new Thickness(44, 0, 44, 21);

        /// <summary>
        /// Optional callbacks; each call uses ?. so null is allowed.
        /// </summary>
        private readonly Action<bool> _commentViewAvailabilityChanged;
        private readonly Action<bool, IList<TopicExecutionObject.InstructionAttachment>> _attachmentsChanged;
        private readonly Action<string> _progressTextChanged;

        /// <summary>
        /// Stored by SetTimeAnimationIconCallback and awaited only by StartTimeIconAnimation.
        /// </summary>
        private Func<Task> _timeAnimationIconCallback;
        /// <summary>
        /// Set once the animation is started and never reset, which limits the animation to one run
        /// per instance.
        /// </summary>
        private bool _timeAnimationStarted;

        private TopicExecutionObject _pageObject;
        private double _progress;
        /// <summary>
        /// The back button starts hidden until a page sets ShowBack; next, cancel and the separator
        /// start visible.
        /// </summary>
        private bool _isBackButtonVisible;
        private bool _isTimeIconVisible;
        private bool _isMenuButtonVisible;
        private bool _isNextButtonVisible = true;
        private bool _isCancelButtonVisible = true;
        private bool _isCancelButtonSeparatorVisible = true;
        private bool _isDocumentInstructionOverlayVisible;
        private bool _documentWasOpen;
        private string _openDownloadDocumentButtonText;
        private double _documentButtonsFrameWidth;
        private bool _isPortraitModeEnabled;
        private Thickness _controlHeaderMargin = TopMarginDefault;
        private Thickness _webViewMargin = WebViewMarginDefault;
        /// <summary>
        /// With 0* for the menu and 40* for the title, the title column takes all the star space at
        /// first.
        /// </summary>
        private GridLength _headerMenuColumnWidth = new GridLength(0, GridUnitType.Star);
        private GridLength _headerTitleColumnWidth = new GridLength(40, GridUnitType.Star);

        /// <summary>
        /// Each command field is null until its Set method runs, so bound buttons have no command
        /// before that.
        /// </summary>
        private ICommand _backCommand;
        private ICommand _nextCommand;
        private ICommand _exitCommand;
        private ICommand _timeDetailCommand;
        private ICommand _openDownloadDocumentCommand;

        /// <param name="url">The training's web page (InstructionManager.GenerateInstructionUrl).</param>
        /// <param name="documentInstruction">The training is a document to open.</param>
        /// <param name="commentViewAvailabilityChanged">Told whether the current page may be commented.</param>
        /// <param name="attachmentsChanged">Told whether the current page has attachments, and which.</param>
        /// <param name="progressTextChanged">Gets the page counter, e.g. "3 / 12".</param>
        public InstructionExecutionViewModelV2(string url,
                                               bool documentInstruction,
                                               Action<bool> commentViewAvailabilityChanged,
                                               Action<bool, IList<TopicExecutionObject.InstructionAttachment>> attachmentsChanged,
                                               Action<string> progressTextChanged)
        {
            Url = url;
            IsDocumentInstruction = documentInstruction;
            _commentViewAvailabilityChanged = commentViewAvailabilityChanged;
            _attachmentsChanged = attachmentsChanged;
            _progressTextChanged = progressTextChanged;

            // A document training shows the "open document" overlay over the web page until the
            // user proceeds.
            _isDocumentInstructionOverlayVisible = documentInstruction;
            // Initial caption of the document button; the host may replace it through the public
            // setter.
            _openDownloadDocumentButtonText = Localize.GetString("topic_exe_v2_action_sheet_option_start_document");
        }

        public string Url { get; }

        public bool IsDocumentInstruction { get; }

        /// <summary>
        /// Called with true when the menu (comment and/or attachments) has entries for the current
        /// page, with false when it has none.
        /// </summary>
        public Action<bool> MenuVisibilityChangeListener { get; set; }

        /// <summary>
        /// The state of the current page as sent by the training web page (JSON).
        /// </summary>
        public TopicExecutionObject PageObject
        {
            get => _pageObject;
            set
            {
                // Raised before the main-thread update, so bindings on PageObject refresh before
                // the derived values do.
                _pageObject = value;
                RaisePropertyChanged(nameof(PageObject));

                // The web page reports from the web view's bridge thread; the callbacks change
                // the page's layout, so they run on the main thread.
                MainThread.BeginInvokeOnMainThread(() => UpdateFromPageObject(value));
            }
        }

        public string DocumentInstructionInfoTitleLabel => Localize.GetString("common_label_document") + ":";

        /// <summary>
        /// Derived from the field; its change notification comes from UpdateFromPageObject, not
        /// from a setter.
        /// </summary>
        public string DocumentTitle => _pageObject?.Title ?? string.Empty;

        public double Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            private set
            {
                _isBackButtonVisible = value;
                RaisePropertyChanged(nameof(IsBackButtonVisible));
            }
        }

        public bool IsTimeIconVisible
        {
            get => _isTimeIconVisible;
            private set
            {
                _isTimeIconVisible = value;
                RaisePropertyChanged(nameof(IsTimeIconVisible));
            }
        }

        /// <summary>
        /// The menu button is shown while the menu has entries for the current page.
        /// </summary>
        public bool IsMenuButtonVisible
        {
            get => _isMenuButtonVisible;
            private set
            {
                _isMenuButtonVisible = value;
                RaisePropertyChanged(nameof(IsMenuButtonVisible));
            }
        }

        public bool IsNextButtonVisible
        {
            get => _isNextButtonVisible;
            set
            {
                _isNextButtonVisible = value;
                RaisePropertyChanged(nameof(IsNextButtonVisible));
            }
        }

        public bool IsCancelButtonVisible
        {
            get => _isCancelButtonVisible;
            set
            {
                _isCancelButtonVisible = value;
                RaisePropertyChanged(nameof(IsCancelButtonVisible));
            }
        }

        public bool IsCancelButtonSeparatorVisible
        {
            get => _isCancelButtonSeparatorVisible;
            set
            {
                _isCancelButtonSeparatorVisible = value;
                RaisePropertyChanged(nameof(IsCancelButtonSeparatorVisible));
            }
        }

        public bool IsDocumentInstructionOverlayVisible
        {
            get => _isDocumentInstructionOverlayVisible;
            set
            {
                _isDocumentInstructionOverlayVisible = value;
                RaisePropertyChanged(nameof(IsDocumentInstructionOverlayVisible));
            }
        }

        /// <summary>
        /// The document of a document training has been opened at least once.
        /// </summary>
        public bool DocumentWasOpen
        {
            get => _documentWasOpen;
            set
            {
                _documentWasOpen = value;
                RaisePropertyChanged(nameof(DocumentWasOpen));
            }
        }

        public string OpenDownloadDocumentButtonText
        {
            get => _openDownloadDocumentButtonText;
            set
            {
                _openDownloadDocumentButtonText = value;
                RaisePropertyChanged(nameof(OpenDownloadDocumentButtonText));
            }
        }

        public double DocumentButtonsFrameWidth
        {
            get => _documentButtonsFrameWidth;
            set
            {
                _documentButtonsFrameWidth = value;
                RaisePropertyChanged(nameof(DocumentButtonsFrameWidth));
            }
        }

        public bool IsPortraitModeEnabled
        {
            get => _isPortraitModeEnabled;
            set
            {
                _isPortraitModeEnabled = value;
                RaisePropertyChanged(nameof(IsPortraitModeEnabled));
            }
        }

        public Thickness ControlHeaderMargin
        {
            get => _controlHeaderMargin;
            set
            {
                _controlHeaderMargin = value;
                RaisePropertyChanged(nameof(ControlHeaderMargin));
            }
        }

        public Thickness WebViewMargin
        {
            get => _webViewMargin;
            set
            {
                _webViewMargin = value;
                RaisePropertyChanged(nameof(WebViewMargin));
            }
        }

        public GridLength HeaderMenuColumnWidth
        {
            get => _headerMenuColumnWidth;
            set
            {
                _headerMenuColumnWidth = value;
                RaisePropertyChanged(nameof(HeaderMenuColumnWidth));
            }
        }

        public GridLength HeaderTitleColumnWidth
        {
            get => _headerTitleColumnWidth;
            set
            {
                _headerTitleColumnWidth = value;
                RaisePropertyChanged(nameof(HeaderTitleColumnWidth));
            }
        }

        public ICommand BackCommand
        {
            get => _backCommand;
            private set
            {
                _backCommand = value;
                RaisePropertyChanged(nameof(BackCommand));
            }
        }

        public ICommand NextCommand
        {
            get => _nextCommand;
            private set
            {
                _nextCommand = value;
                RaisePropertyChanged(nameof(NextCommand));
            }
        }

        public ICommand ExitCommand
        {
            get => _exitCommand;
            private set
            {
                _exitCommand = value;
                RaisePropertyChanged(nameof(ExitCommand));
            }
        }

        public ICommand TimeDetailCommand
        {
            get => _timeDetailCommand;
            private set
            {
                _timeDetailCommand = value;
                RaisePropertyChanged(nameof(TimeDetailCommand));
            }
        }

        public ICommand OpenDownloadDocumentCommand
        {
            get => _openDownloadDocumentCommand;
            private set
            {
                _openDownloadDocumentCommand = value;
                RaisePropertyChanged(nameof(OpenDownloadDocumentCommand));
            }
        }

        /// <summary>
        /// Each Set method builds a new Command and raises the change, so bound buttons pick up the
        /// new instance. A null delegate gives a command that does nothing.
        /// </summary>
        public void SetBackCommand(Action backClicked)
        {
            BackCommand = new Command(() => backClicked?.Invoke());
        }

        public void SetNextCommand(Func<Task> nextClicked)
        {
            // The callback's task is awaited inside the async lambda.
            NextCommand = new Command(async () =>
            {
                if (nextClicked != null)
                {
                    await nextClicked();
                }
            });
        }

        public void SetExitClicked(Action exitClicked)
        {
            ExitCommand = new Command(() => exitClicked?.Invoke());
        }

        public void SetTimeDetailCallback(Action timeDetailClicked)
        {
            TimeDetailCommand = new Command(() => timeDetailClicked?.Invoke());
        }

        public void SetOpenDownloadDocumentCommand(Func<Task> openDownloadDocument)
        {
            OpenDownloadDocumentCommand = new Command(async () =>
            {
                if (openDownloadDocument != null)
                {
                    await openDownloadDocument();
                }
            });
        }

        /// <summary>
        /// The animation of the time icon; it is started once, when the first page with a time
        /// limit arrives.
        /// </summary>
        public void SetTimeAnimationIconCallback(Func<Task> timeAnimationIconCallback)
        {
            // Only stored. If it is still null when the first timed page arrives, the started flag
            // stays false, so a later timed page starts the animation.
            _timeAnimationIconCallback = timeAnimationIconCallback;
        }

        private void UpdateFromPageObject(TopicExecutionObject pageObject)
        {
            // A null PageObject is still scheduled from the setter, but it changes nothing here.
            if (pageObject == null)
            {
                return;
            }

            // DocumentTitle reads the new page object, so it is re-announced here.
            RaisePropertyChanged(nameof(DocumentTitle));

            // A comment needs both the page's permission and comments being enabled in the
            // training config.
            var hasCommentView = pageObject.AllowComment && InstructionConfigManager.Instance.IsCommentEnabled();
            _commentViewAvailabilityChanged?.Invoke(hasCommentView);

            // A null or empty list counts as no attachments, but the list, possibly null, is still
            // passed on.
            var hasAttachments = pageObject.Attachments != null && pageObject.Attachments.Count > 0;
            _attachmentsChanged?.Invoke(hasAttachments, pageObject.Attachments);

            // The menu listener is told after both callbacks, with the same value the button uses.
            IsMenuButtonVisible = hasCommentView || hasAttachments;
            MenuVisibilityChangeListener?.Invoke(IsMenuButtonVisible);

            // Without page data or with a total of 0, the previous progress and counter stay as
            // they were, which also avoids dividing by zero.
            if (pageObject.Page != null && pageObject.Page.Total > 0)
            {
                // The cast avoids integer division; for example, page 3 of 12 gives 3.0 / 12 * 100
                // = 25.
                Progress = (double)pageObject.Page.Current / pageObject.Page.Total * 100;
                _progressTextChanged?.Invoke($"{pageObject.Page.Current} / {pageObject.Page.Total}");
            }

            // Missing button data hides the back button.
            IsBackButtonVisible = pageObject.Buttons != null && pageObject.Buttons.ShowBack;

            // The icon is shown only when the page's MaxTopicTime is above 0.
            IsTimeIconVisible = pageObject.Times != null && pageObject.Times.MaxTopicTime > 0;
            if (IsTimeIconVisible && !_timeAnimationStarted && _timeAnimationIconCallback != null)
            {
                // The flag is set before the start, so later timed pages never start a second run.
                _timeAnimationStarted = true;
                StartTimeIconAnimation();
            }
        }

        /// <summary>
        /// An exception escaping an async void method would be rethrown on the calling context; the
        /// catch logs only its message instead.
        /// </summary>
        private async void StartTimeIconAnimation()
        {
            try
            {
                // Non-null here, because UpdateFromPageObject checks the callback before starting.
                await _timeAnimationIconCallback();
            }
            catch (Exception e)
            {
                Logger.WriteLine("time icon animation: " + e.Message);
            }
        }
    }
}
