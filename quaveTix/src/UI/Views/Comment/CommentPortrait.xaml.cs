/*
 * Code-behind for a portrait comment view that exposes its XAML-named elements through read-only
 * properties and passes submit taps to an upload callback. When the comment editor loses focus, it
 * hides the editor in the bound CommentPageViewModel and stores the typed text in Comment or
 * Subject, or a localized placeholder if blank.
 */
using System;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Comment
{
    public partial class CommentPortrait : ContentView
    {
        /// <summary>
        /// Upload delegate from the constructor; if null, taps do nothing.
        /// </summary>
        readonly Func<Task> submitTappedCallback;

        public Grid GridRoot { get; }

        public Grid GridOverlay { get; }

        public AbsoluteLayout AbsoluteLayoutRoot { get; }

        public CustomViews.DoneEditor CommentEditor { get; }

        public StackLayout HeaderStack { get; }

        public Frame EditorContainerFrame { get; }

        public CommentPortrait(Func<Task> uploadFunc)
        {
            // Must run first: it creates the named XAML elements assigned to the properties below.
            InitializeComponent();
            submitTappedCallback = uploadFunc;

            GridOverlay = gridOverlay;
            GridRoot = GridRootContainer;
            AbsoluteLayoutRoot = AbsoluteLayoutEditorContainer;
            HeaderStack = StackLayoutHeader;
            EditorContainerFrame = FrameEditor;
            CommentEditor = EditorCommentXaml;

            CommentEditor.Unfocused += (sender, args) =>
            {
                if (BindingContext is CommentPageViewModel viewModel)
                {
                    viewModel.EditorVisibility = false;

                    // CurrentSource picks the target field and must be non-null, since Equals is
                    // called on it; a value matching neither key leaves both fields unchanged.
                    if (viewModel.CurrentSource.Equals("source_comment"))
                    {
                        // Whitespace-only text such as "  " counts as blank.
                        if (string.IsNullOrWhiteSpace((sender as Editor)?.Text))
                        {
                            viewModel.Comment = Localize.GetString("comment_view_editor_placeholder_comment");
                        }
                        else
                        {
                            viewModel.Comment = (sender as Editor)?.Text;
                        }
                    }
                    else if (viewModel.CurrentSource.Equals("souce_subject"))
                    {
                        if (string.IsNullOrWhiteSpace((sender as Editor)?.Text))
                        {
                            viewModel.Subject = Localize.GetString("comment_view_editor_placeholder_subject");
                        }
                        else
                        {
                            viewModel.Subject = (sender as Editor)?.Text;
                        }
                    }
                }

                // Runs for any binding context, including one that is not a CommentPageViewModel.
                GridRoot.BackgroundColor = Color.White;
            };
        }

        void SubmitTapped(object sender, EventArgs e)
        {
            submitTappedCallback?.Invoke();
        }
    }
}
