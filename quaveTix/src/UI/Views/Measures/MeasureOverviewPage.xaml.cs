/*
 * Shows a filtered, lazily loaded list of measures and opens a measure's detail page when one is
 * tapped. The constructor builds the view model from the filter and optional place id, then gives
 * the grid and item template to the lazy loading list. Each time the page appears, it counts the
 * matching measures and starts the list with three callbacks: count, load a page and selection.
 * Loading turns ids from MeasureManager into RMeasureDetail records from the local database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Models.Measures;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Measures.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Measures
{
    public partial class MeasureOverviewPage : SEContentPage
    {
        private readonly MeasureOverviewViewModel viewModel;
        private readonly LazyLoadingListSelectionOverlayContentView lazyLoadingList;
        private DataTemplate measureOverviewTemplate;

        public MeasureOverviewPage(List<ListFilterItem> filter, string placeObjectId = null) : base(true, true)
        {
            InitializeComponent();
            HideConnectivityStatusToolbarItem();
            viewModel = new MeasureOverviewViewModel(filter, placeObjectId);
            BindingContext = viewModel;
            lazyLoadingList = new LazyLoadingListSelectionOverlayContentView(this, gridList);
            measureOverviewTemplate = new DataTemplate(typeof(MeasureOverviewTemplate));

            Title = viewModel.LabelMeasureOverview;

            viewModel.IsBusy = true;
            lazyLoadingList.SetItemTemplate(ref measureOverviewTemplate);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on the main thread so the busy flag and list change on the UI thread; the short
            // delay lets the indicator draw before the count query.
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100); // delay for the rendering of the IsBusy Indicator
                viewModel.MeasureCount = await MeasureManager.Instance.GetMeasureCount(viewModel.Filter);
                viewModel.IsBusy = false;
                // The list keeps calling back into the three methods below with the filter held by
                // the view model.
                lazyLoadingList.Show(50, viewModel.Filter, OnLoadMeasureCount, OnLoadMeasures, OnMeasuresSelected);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Set on leaving so the indicator is already shown until OnAppearing clears it.
            viewModel.IsBusy = true;
            lazyLoadingList.Hide();
        }

        private async Task<int> OnLoadMeasureCount(List<ListFilterItem> filter)
        {
            return await MeasureManager.Instance.GetMeasureCount(filter);
        }

        private async Task<List<object>> OnLoadMeasures(int startIndex, int count, List<ListFilterItem> filter)
        {
            // Ids that do not parse as int or have no stored record are skipped, so the result can
            // be shorter than requested: ids "12", "x" and "40" with only 12 stored give one
            // measure.
            List<string> measureIds = await MeasureManager.Instance.GetMeasures(startIndex, count, filter);
            var measures = new List<object>();
            var realm = DBManager.GetInstance();

            // Completed right away, so the await returns the finished list at once.
            TaskCompletionSource<List<object>> taskCompletionSource = new TaskCompletionSource<List<object>>();
            foreach (var id in measureIds)
            {
                if (int.TryParse(id, out var idNumber))
                {
                    var measure = realm.All<RMeasureDetail>().FirstOrDefault(m => m.id == idNumber);

                    if (measure != null)
                    {
                        measures.Add(measure);
                    }
                }
            }
            taskCompletionSource.SetResult(measures);
            return await taskCompletionSource.Task;
        }

        private void OnMeasuresSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            object selectedObject = eventArgs.SelectedItem;
            // Selected items of any other type are ignored.
            RMeasureDetail measure = selectedObject as RMeasureDetail;
            if (measure != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;
                    await Task.Delay(100); // delay for the rendering of the IsBusy Indicator
                    MeasurePage measurepage = new MeasurePage(measure.ObjectId, null, measure.area, measure.areaId, false, null);
                    await Navigation.PushAsync(measurepage);
                });
            }
        }
    }
}
