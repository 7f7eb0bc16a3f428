/*
 * Holds the bindable state for a subject-and-comment editing page. It provides localized labels,
 * the editor's text, placeholder, visibility and bounds, and layout thicknesses that depend on
 * whether the device has a notch and which platform it runs on. Setters notify bound views through
 * RaisePropertyChanged. The tap commands wrap handlers the caller supplies to the constructor,
 * except the Android portrait grid command, which only changes state inside this class.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Interfaces;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    public class CommentPageViewModel : BaseViewModel
    {
        public const double EDITOR_HEIGHT = 240;
        public const string SOURCE_SUBJECT = "souce_subject";
        public const string SOURCE_COMMENT = "source_comment";

        /// <summary>
        /// This property raises no change notification, so a view bound to it is not told when it
        /// changes.
        /// </summary>
        public string CurrentSource { get; set; }

        private string editorText;
        public string EditorText 
        { 
            get => editorText;
            set
            {
                editorText = value;
                RaisePropertyChanged(nameof(EditorText));
            }
        }

        /// <summary>
        /// Each label looks up its localized string on every read and never raises a change
        /// notification, so a view sees new text only when it re-reads the binding.
        /// </summary>
        public string CommentLabel => Localize.GetString("comment_view_comment_label");
        public string SubjectLabel => Localize.GetString("comment_view_subject_label");
        public string CloseLabel => Localize.GetString("Close");
        public string DroidSubjectPlaceholder => Localize.GetString("comment_view_editor_placeholder_subject");
        public string DroidCommentPlaceholder => Localize.GetString("comment_view_editor_placeholder_comment");
        public string SubmitButtonLabel => Localize.GetString("comment_submit_button_label");
        public string DontSubmitButtonLabel => Localize.GetString("comment_dont_submit_button_label");

        private string editorPlaceholder = null;
        public string EditorPlaceholder 
        { 
            get => editorPlaceholder;
            set
            {
                editorPlaceholder = value;
                RaisePropertyChanged(nameof(EditorPlaceholder));
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor, so Subject starts with the localized
        /// subject placeholder text instead of null or an empty string.
        /// </summary>
        private string subject = Localize.GetString("comment_view_editor_placeholder_subject");
        public string Subject 
        { 
            get => subject;
            set
            {
                subject = value;
                RaisePropertyChanged(nameof(Subject));
            } 
        }

        /// <summary>
        /// Like Subject, Comment starts with the localized comment placeholder text until something
        /// assigns a new value.
        /// </summary>
        private string comment = Localize.GetString("comment_view_editor_placeholder_comment");
        public string Comment 
        { 
            get => comment;
            set
            {
                comment = value;
                RaisePropertyChanged(nameof(Comment));
            } 
        }

        /// <summary>
        /// These are plain auto-properties set from outside this class, and they raise no change
        /// notification.
        /// </summary>
        public bool IsPortrait { get; set; }
        public bool IsIphoneX { get; set; }
        public bool IsTablet { get; set; }

        public ICommand CloseTappedCommand { get; set; }
        public ICommand SubjectTappedCommand { get; set; }
        public ICommand CommentTappedCommand { get; set; }
        public ICommand TappedCommentGridDroidPortrait { get; set; }

        private bool editorVisibility = false;
        public bool EditorVisibility 
        { 
            get => editorVisibility;
            set
            {
                editorVisibility = value;
                RaisePropertyChanged(nameof(EditorVisibility));
            }
        }

        private Rectangle editorLayoutBounds = new Rectangle(0, 100, EDITOR_HEIGHT, 400);

        public Rectangle EditorLayoutBounds 
        { 
            get => editorLayoutBounds;
            set 
            { 
                editorLayoutBounds = value;
                RaisePropertyChanged(nameof(EditorLayoutBounds));
            }
        }
        
        public double ScreenWidth { get; set; }

        public Thickness EditorMarginPortrait => new Thickness(5, 5, 5, 5);
        /// <summary>
        /// Each read resolves IDeviceInformation through DependencyService and calls HasNotch
        /// again, so nothing is cached. Thickness takes (left, top, right, bottom), which gives a
        /// notched device 30 units of side margin instead of 20.
        /// </summary>
        public Thickness EditorMarginLandscape =>  DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(30, 5, 30, 5) : new Thickness(20, 5, 20, 5);

        /// <summary>
        /// The top margin is chosen in order: 40 on a notched device, otherwise 20 on iOS,
        /// otherwise 0. For example, an Android device without a notch gets no top margin.
        /// </summary>
        public Thickness PortraitHeaderMargin =>  DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(0, 40, 0, 0) : Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0, 0, 0, 0);
        public Thickness PortraitSubmitButtonPadding => DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(0, 0, 0, 15) : new Thickness(0, 0, 0, 0);

        
        public Thickness LandscapeHeaderMargin => DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(0, 0, 0, 0) : new Thickness(0, 0, 0, 0);
        public Thickness LandscapeHeaderPadding => DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(30, 0, 30, 0) : new Thickness(10, 0, 10, 0);
        public Thickness LandscapeMainContentMargin => DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(30, 10, 30, 10) : new Thickness(10, 5, 10, 5);
        public Thickness LandscapeSubmitButtonPadding => DependencyService.Get<IDeviceInformation>().HasNotch() ? new Thickness(0, 0, 0, 15) : new Thickness(0, 0, 0, 0);


        private string title;
        public string Title 
        { 
            get => title; 
            set 
            { 
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private int id = 0;
        public int Id
        {
            get => id;
            set
            {
                // Raising IdLabel here as well makes views bound to the label refresh, because
                // IdLabel's text is derived from Id.
                id = value;
                RaisePropertyChanged(nameof(Id));
                RaisePropertyChanged(nameof(IdLabel));
            }
        }

        private string idLabel;
        public string IdLabel 
        { 
            // The getter rebuilds the text from Id on every read. For example, Id 42 gives "Id:
            // 42", and the default 0 gives "Id: 0".
            get => "Id: " + Id.ToString(); 
            set
            {
                idLabel = value;
                RaisePropertyChanged(nameof(IdLabel));
            }
        }

        private bool isDroidPortraitTypingContainerVisible = false;
        public bool IsDroidPortraitTypingContainerVisible
        {
            get => isDroidPortraitTypingContainerVisible;
            set 
            {
                isDroidPortraitTypingContainerVisible = value;
                RaisePropertyChanged(nameof(IsDroidPortraitTypingContainerVisible));
            }
        }

        private double droidPortraitCommentContainerHeight;
        public double DroidPortraitCommentContainerHeight { 
            get => droidPortraitCommentContainerHeight;
            set
            {
                droidPortraitCommentContainerHeight = value;
                RaisePropertyChanged(nameof(DroidPortraitCommentContainerHeight));
            }
        }

        private bool isCloseButtonVisible;
        public bool IsCloseButtonVisible
        {
            get => isCloseButtonVisible;
            set
            {
                isCloseButtonVisible = value;
                RaisePropertyChanged(nameof(IsCloseButtonVisible));
            }
        }

        /// <summary>
        /// Field initializers have already set Subject and Comment to their placeholders before
        /// this body runs. Only the three supplied actions are wrapped in commands here.
        /// </summary>
        public CommentPageViewModel(Action subjectTapped, Action commentTapped, Action closeTapped)
        {
            SubjectTappedCommand = new Command(subjectTapped);
            CommentTappedCommand = new Command(commentTapped);

            // This command only ever sets the Android portrait typing container to visible.
            // Nothing in this class sets it back to false.
            TappedCommentGridDroidPortrait = new Command(() =>
            {
                IsDroidPortraitTypingContainerVisible = true;
            });

            CloseTappedCommand = new Command(closeTapped);
        }
    }
}
