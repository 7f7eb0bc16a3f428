/*
 * Android portrait comment view: submit taps run a caller-supplied async callback, showing the
 * comment overlay grid focuses its editor after a short delay, and unfocusing the editor hides the
 * typing container through the page view model.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Comment
{
    public partial class CommentPortraitDroid
    {
        private readonly Func<Task> submitTappedCallback;

        public Grid GridOverlay { get; }

        public StackLayout StackLayoutHeader { get; private set; }
        
        public CommentPortraitDroid(Func<Task> uploadFunc)
        {
            InitializeComponent();

            submitTappedCallback = uploadFunc;

            StackLayoutHeader = StackLayoutHeaderXaml;
            GridOverlay = gridOverlay;
            
            // The cast throws unless BindingContext is a CommentPageViewModel.
            EditorCommentOverlay.Unfocused += (sender, args) =>
            {
                ((CommentPageViewModel)BindingContext).IsDroidPortraitTypingContainerVisible = false;
            };
        }
        
        private void SubmitTapped(object sender, EventArgs e)
        {
            // The task is not awaited, so the handler returns before the callback finishes.
            submitTappedCallback?.Invoke();
        }
        
        private async void GridCommentOverlay_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes that leave the grid shown continue; hiding it does nothing.
            if (!e.PropertyName.Equals("IsVisible") || !((Grid)sender).IsVisible)
            {
                return;
            }

            await System.Threading.Tasks.Task.Delay(100);
            EditorCommentOverlay.Focus();
        }
    }
}
