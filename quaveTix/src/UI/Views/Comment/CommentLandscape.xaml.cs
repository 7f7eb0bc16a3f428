/*
 * A landscape comment view that exposes its XAML-named layout parts as read-only properties and
 * passes submit taps to a callback given by its creator. When the editor loses focus, the view
 * writes the edited text back to the bound CommentPageViewModel, choosing Comment or Subject by
 * the view model's CurrentSource. It then hides the editor and resets the root background to
 * white.
 */
using System;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Comment
{
    public partial class CommentLandscape : ContentView
    {
        private readonly Func<Task> submitTappedCallback;

        public Grid GridRoot { get; }

        public Grid MainContent { get; }

        public AbsoluteLayout AbsoluteLayoutRoot { get; }

        public CustomViews.DoneEditor CommentEditor { get; }

        public StackLayout HeaderStack { get; }

        public Frame EditorContainerFrame { get; }

        public Grid GridOverlay { get; }

        public CommentLandscape(Func<Task> uploadFunc)
        {
            // InitializeComponent must run first, because it creates the named XAML elements that
            // the properties below copy.
            this.InitializeComponent();
            this.submitTappedCallback = uploadFunc;
            this.GridOverlay = gridOverlay;
            this.GridRoot = this.GridRootContainer;
            this.MainContent = this.GridMainContent;
            this.AbsoluteLayoutRoot = this.AbsoluteLayoutEditorContainer;
            this.HeaderStack = this.StackLayoutHeader;
            this.EditorContainerFrame = this.FrameEditor;
            this.CommentEditor = this.EditorCommentXaml;
            // The handler reads BindingContext when focus is lost, not at construction, so a
            // context set later is still used.
            CommentEditor.Unfocused += EditorCommentUnfocused;
        }

        private void SubmitTapped(object sender, EventArgs e)
        {
            // A null callback makes the tap do nothing.
            this.submitTappedCallback?.Invoke();
        }

        private void EditorCommentUnfocused(object sender, FocusEventArgs args)
        {
            // If the binding context is not a CommentPageViewModel, the view-model updates are
            // skipped but the background still resets.
            CommentPageViewModel pageViewModel = this.BindingContext as CommentPageViewModel;

            if (pageViewModel != null)
            {
                pageViewModel.EditorVisibility = false;
                if (pageViewModel.CurrentSource.Equals("source_comment"))
                {
                    // Blank or whitespace-only text, such as "   ", is replaced by the localized
                    // placeholder instead of being stored.
                    if (string.IsNullOrWhiteSpace((sender as Editor)?.Text))
                    {
                        pageViewModel.Comment = Localize.GetString("comment_view_editor_placeholder_comment");
                    }
                    else
                    {
                        pageViewModel.Comment = (sender as Editor)?.Text;
                    }
                }
                else if (pageViewModel.CurrentSource.Equals("souce_subject"))
                {
                    if (string.IsNullOrWhiteSpace((sender as Editor)?.Text))
                    {
                        pageViewModel.Subject = Localize.GetString("comment_view_editor_placeholder_subject");
                    }
                    else
                    {
                        pageViewModel.Subject = (sender as Editor)?.Text;
                    }
                }
            }
            // This runs on every unfocus, whatever the binding context.
            this.GridRoot.BackgroundColor = Color.White;
        }
    }
}
