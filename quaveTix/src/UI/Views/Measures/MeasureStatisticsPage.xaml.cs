/*
 * Loads measure statistics through the view model on each appearance and slides every one in from
 * the right with a staggered fade. The list is cleared and rebuilt each time the page appears. The
 * view model's busy flag is set at construction and on disappearing, and cleared only after
 * loading finishes. Tapping a statistic hands its filter list to a newly pushed overview page for
 * the same place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.UI.Models;
using quaveTix.UI.Views.Measures.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.iOS.UI.ViewModel;

namespace quaveTix.UI.Views.Measures {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasureStatisticsPage : SEContentPage {
        readonly MeasureStatisticsViewModel viewModel;

        public MeasureStatisticsPage(string placeObjectId = null) : base(true, true) {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();
            viewModel = new MeasureStatisticsViewModel(placeObjectId);
            BindingContext = viewModel;

            Title = viewModel.LabelMeasureOverview;
            // Stays busy until the load in OnAppearing completes.
            viewModel.IsBusy = true;
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(async () => {
                slStatistics.Children.Clear();
                var statistics = await viewModel.Load(OnStatisticTapped);
                int delay = 0;
                foreach (var statistic in statistics) {
                    // Starting one content width to the right puts the view off-screen, so the
                    // animation slides it into place.
                    var measureStatisticView = new MeasureStatisticView { BindingContext = statistic, TranslationX = Content.Width };
                    slStatistics.Children.Add(measureStatisticView);

                    // Copies the counter so each closure keeps its own index; for example, the
                    // third view waits 200 ms.
                    var statisticDelay = delay;
                    Device.BeginInvokeOnMainThread(async () => {
                        await Task.Delay(statisticDelay * 100);
                        // Runs for 250 ms with 16 ms steps. The callback receives progress from 0
                        // to 1, the view's Id keeps each animation's name distinct, and returning
                        // false stops it repeating.
                        measureStatisticView.Animate(measureStatisticView.Id.ToString(), (time) => OnFadeInMeasureStatistic(measureStatisticView, time), 16, 250, Easing.SinInOut, (d, b) => OnFadeInMeasureStatisticComplete(measureStatisticView, d, b), () => false);
                    });
                    delay++;
                }
                viewModel.IsDataAvailable = statistics.Any();
                viewModel.IsBusy = false;
            });
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Keeps the page busy until the next appearance reloads the data.
            viewModel.IsBusy = true;
        }

        private void OnStatisticTapped(List<ListFilterItem> filter) {
            Device.BeginInvokeOnMainThread(async () => {
                viewModel.IsBusy = true;
                await Task.Delay(100);

                var measuresPage = new MeasureOverviewPage(filter, viewModel.PlaceObjectId);
                await Navigation.PushAsync(measuresPage);
            });
        }

        void OnFadeInMeasureStatistic(View view, double time) {
            view.Opacity = time;
            // At time 0.5 the view is half opaque and half a content width right of its final
            // place.
            view.TranslationX = Content.Width * (1 - time);
        }

        /// <summary>
        /// Sets the end values exactly, whatever progress the last step reported.
        /// </summary>
        void OnFadeInMeasureStatisticComplete(View view, double d, bool b) {
            view.Opacity = 1;
            view.TranslationX = 0;
        }
    }
}
