/*
 * Provides the commands and bindable layout values for a menu with two actions, writing a comment
 * and opening attachments. Each action command runs the async callback passed to the constructor,
 * but only if the matching availability flag is true and the callback is not null. The page
 * supplies the availability flags, badge text, column width, margin and ContentViewTappedCallback.
 * Every setter raises a change notification so bound views update.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// The menu shown over a running training: write a comment, show the page's attachments.
    /// </summary>
    public class InstructionMenuContentViewViewModel : BaseViewModel
    {
        /// <summary>
        /// Callbacks supplied by the owner. Either may be null, in which case its command does
        /// nothing on tap.
        /// </summary>
        private readonly Func<Task> _commentTapped;
        private readonly Func<Task> _attachmentsTapped;

        private bool _isCommentViewAvailable;
        private bool _isAttachmentViewAvailable;
        /// <summary>
        /// Until the page sets them, the menu shows no badge text, a zero-width left column and no
        /// margin.
        /// </summary>
        private string _attachmentButtonBadgeCount = string.Empty;
        private GridLength _menuLeftColumnWidth = new GridLength(0);
        private Thickness _menuMargin = new Thickness(0);

        public InstructionMenuContentViewViewModel(Func<Task> commentTapped, Func<Task> attachmentsTapped)
        {
            _commentTapped = commentTapped;
            _attachmentsTapped = attachmentsTapped;

            // A tap beside the entries closes the menu again.
            ContentViewTapped = new Command(() => ContentViewTappedCallback?.Invoke());

            // Command takes an Action, so this lambda is async void. Execute returns at the first
            // await, and the callback's result is not handed back to the caller.
            AddCommentCommand = new Command(async () =>
            {
                // The flag is read at tap time, so changing IsCommentViewAvailable later takes
                // effect without a new command. CanExecute stays true, so the flag alone does not
                // disable a bound button.
                if (IsCommentViewAvailable && _commentTapped != null)
                {
                    await _commentTapped();
                }
            });

            ShowAttachmentCommand = new Command(async () =>
            {
                if (IsAttachmentViewAvailable && _attachmentsTapped != null)
                {
                    await _attachmentsTapped();
                }
            });
        }

        /// <summary>
        /// Set by the page: toggles the menu when the free area of the menu is tapped.
        /// </summary>
        public Action ContentViewTappedCallback { get; set; }

        /// <summary>
        /// All three commands are created once in the constructor and never replaced.
        /// </summary>
        public ICommand ContentViewTapped { get; }
        public ICommand AddCommentCommand { get; }
        public ICommand ShowAttachmentCommand { get; }

        /// <summary>
        /// Both labels are looked up on every read and are not cached.
        /// </summary>
        public string AddCommentLabel => Localize.GetString("topic_exe_v2_action_sheet_option_write_comment");
        public string ViewAttachmentsLabel => Localize.GetString("common_label_attachments");

        public bool IsCommentViewAvailable
        {
            get => _isCommentViewAvailable;
            set
            {
                _isCommentViewAvailable = value;
                // The notification is raised even when the value does not change.
                RaisePropertyChanged(nameof(IsCommentViewAvailable));
            }
        }

        public bool IsAttachmentViewAvailable
        {
            get => _isAttachmentViewAvailable;
            set
            {
                _isAttachmentViewAvailable = value;
                RaisePropertyChanged(nameof(IsAttachmentViewAvailable));
            }
        }

        public string AttachmentButtonBadgeCount
        {
            get => _attachmentButtonBadgeCount;
            set
            {
                _attachmentButtonBadgeCount = value;
                RaisePropertyChanged(nameof(AttachmentButtonBadgeCount));
            }
        }

        /// <summary>
        /// Width of the blank column left of the entries; the page lines it up with the header's
        /// left margin.
        /// </summary>
        public GridLength MenuLeftColumnWidth
        {
            get => _menuLeftColumnWidth;
            set
            {
                _menuLeftColumnWidth = value;
                RaisePropertyChanged(nameof(MenuLeftColumnWidth));
            }
        }

        public Thickness MenuMargin
        {
            get => _menuMargin;
            set
            {
                _menuMargin = value;
                RaisePropertyChanged(nameof(MenuMargin));
            }
        }
    }
}
