using System;
using LocalizationPortableLib;
using quaveTix.Helper;
using quaveTix.UI.Views.CustomViews.HybridWebView;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Voting
{
    /// <summary>
    /// Runs a vote in the page's voting web view, with a close button and a loading indicator.
    /// When the vote ends or is closed, the view leaves its layout and releases the web view, so
    /// the page can use it for the next vote.
    /// </summary>
    public class VotingExecution : ContentView
    {
        private readonly VotingWebView _votingWebView;
        private readonly Action _onClose;
        private readonly Action<bool, string> _onVoteEnded;
        private readonly Grid _gridRoot;
        private readonly ActivityIndicator _activityIndicator;
        private bool _isFinished;

        /// <param name="votingWebView">The web view, its Url already set to the vote.</param>
        /// <param name="onClose">Called after the user closed the vote.</param>
        /// <param name="onVoteEnded">Called with (error, message) when the web page ends the vote.</param>
        public VotingExecution(VotingWebView votingWebView, Action onClose, Action<bool, string> onVoteEnded)
        {
            _votingWebView = votingWebView;
            _onClose = onClose;
            _onVoteEnded = onVoteEnded;

            _activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Colors.SAM_CDC,
                IsRunning = false,
                IsVisible = false
            };

            var closeButton = new Button
            {
                Text = Localize.GetString("Close"),
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                TextColor = Colors.SAM_COMPLEMENT
            };
            closeButton.Clicked += (sender, eventArgs) => Finish(() => _onClose?.Invoke());

            _votingWebView.StartLoading = () => SetLoading(true);
            _votingWebView.FinishedLoading = () => SetLoading(false);
            _votingWebView.VoteEnded = (error, message) => Finish(() => _onVoteEnded?.Invoke(error, message));

            _gridRoot = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            _gridRoot.Children.Add(closeButton, 0, 0);
            _gridRoot.Children.Add(_votingWebView, 0, 1);
            _gridRoot.Children.Add(_activityIndicator, 0, 1);

            Content = _gridRoot;
        }

        private void SetLoading(bool isLoading)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _activityIndicator.IsRunning = isLoading;
                _activityIndicator.IsVisible = isLoading;
            });
        }

        /// <summary>
        /// The web view may report the end from a background thread; only the first end or close
        /// is handled.
        /// </summary>
        private void Finish(Action callback)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_isFinished)
                {
                    return;
                }

                _isFinished = true;
                _gridRoot.Children.Remove(_votingWebView);
                if (Parent is Layout<View> parentLayout)
                {
                    parentLayout.Children.Remove(this);
                }

                callback();
            });
        }
    }
}
