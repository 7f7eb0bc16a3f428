/*
 * Lists the measures of one risk-assessment node in an overlay and lets the user filter, sort,
 * open or add them. The constructor builds the view model from the node id, configures the overlay
 * and leaves the page busy. OnAppearing loads the measures, fills the overlay from
 * FilteredMeasures, then clears busy and enables the bottom bar. Filtering and sorting pick an
 * option from an action sheet, have the view model rebuild FilteredMeasures and redraw the overlay
 * from it. Opening or adding a measure sets busy and disables the bottom bar before pushing a
 * MeasurePage; OnDisappearing does the same, and the next load in OnAppearing lifts it.
 */
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.RiskAssessment;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Measures;
using quaveTix.UI.Views.RiskAssessment.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace quaveTix.UI.Views.RiskAssessment
{
    public partial class RiskAssessmentMeasureOverviewPage : SEContentPage
    {
        /// <summary>
        /// Left and right margin used on iPhone X devices in landscape; see OnSizeAllocated.
        /// </summary>
        private static readonly double MARGIN_IPHONEX = 40;

        RiskAssessmentMeasureOverviewViewModel viewModel;
        ListSelectionOverlayContentView listSelectionOverlayContentView;
        DataTemplate measureTemplate;

        // causing error if bottom bar is re-initialized after page navigation
        bool isBottomBarInitialized = false;

        public RiskAssessmentMeasureOverviewPage(string nodeId)
            : base(true, true)
        {
            InitializeComponent();
            HideConnectivityStatusToolbarItem();
            SetupToolbar();

            this.viewModel = new RiskAssessmentMeasureOverviewViewModel(nodeId);
            this.BindingContext = viewModel;
            Title = viewModel.MeasureOverview;

            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridOverlay);
            measureTemplate = new DataTemplate(typeof(RiskAssessmentMeasureTemplate));

            // Busy stays set until the LoadMeasures callback in OnAppearing has shown the list.
            viewModel.IsBusy = true;

            listSelectionOverlayContentView.ShowBorders(false);
            listSelectionOverlayContentView.ShowToolbar(false);
            listSelectionOverlayContentView.EnableAutoHide(false);

            // The overlay gets the shared measure template, so every list row is built as a
            // RiskAssessmentMeasureTemplate.
            listSelectionOverlayContentView.SetItemTemplate(ref measureTemplate);
        }

        private void SetupButtomBar()
        {
            // The add button exists only when the bar is visible; the isBottomBarInitialized guard
            // in OnAppearing stops it from being added again on each appearance.
            if (viewModel.IsBottomBarVisible)
            {
                BottomBar.AddItem("ic_add_circle_outline_black_24dp", () => OnAddMeasure());
            }
        }

        /// <summary>
        /// Adds two toolbar items, sort first and filter second, each opening its own action sheet.
        /// </summary>
        private void SetupToolbar()
        {
            ToolbarItem toolbarItem = new ToolbarItem
            {
                IconImageSource = "ic_sort_white",
                Command = new Command(() =>
                {
                    OnShowSortingTypeSelection();
                })
            };

            ToolbarItems.Add(toolbarItem);

            toolbarItem = new ToolbarItem
            {
                IconImageSource = "ic_filter_list_white",
                Command = new Command(() =>
                {
                    OnShowFilterSelection();
                })
            };

            ToolbarItems.Add(toolbarItem);
        }

        private void OnShowFilterSelection()
        {
            // status names must be sorted alphabetical
            List<string> status = new List<string>() {
                viewModel.StatusDone,
                viewModel.StatusOpen,
                viewModel.StatusOverdue
            };

            // Sorting before the insert keeps the "all" option at the top whatever its text, with
            // the three statuses below it in alphabetical order of their displayed text.
            status = status.OrderBy(o => o).ToList();
            status.Insert(0, viewModel.StatusAll);

            // No destructive button is shown; the picked label is passed to OnFilterSelected.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                viewModel.FilterMessageTitle,
                viewModel.Cancel,
                null,
                status.ToArray(),
                OnFilterSelected);
        }

        private void OnFilterSelected(string status)
        {
            // The overlay is redrawn from FilteredMeasures, so the list shows the filter's result.
            viewModel.FilterMeasures(status);

            listSelectionOverlayContentView.InitializeAndShow(
                string.Empty,
                viewModel.FilteredMeasures,
                OnMeasureSelected,
                false
                );
        }

        private void OnShowSortingTypeSelection()
        {
            string[] types = { viewModel.SortingID, viewModel.SortingTitle, viewModel.SortingStatus };
            // The options are ordered by their displayed text, so their order can change with the
            // language.
            types = types.OrderBy(o => o).ToArray();

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                viewModel.SortingMessageTitle,
                viewModel.Cancel,
                null,
                types,
                OnSortingTypeSelected);
        }

        private void OnSortingTypeSelected(string type)
        {
            viewModel.SortMeasures(type);

            listSelectionOverlayContentView.InitializeAndShow(
                string.Empty,
                viewModel.FilteredMeasures,
                OnMeasureSelected,
                false
                );
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // UpdateMeasure runs before LoadMeasures, and the list is only redrawn inside the load
            // callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.UpdateMeasure();

                await viewModel.LoadMeasures(() =>
                {
                    // init with measures
                    listSelectionOverlayContentView.InitializeAndShow(
                        string.Empty,
                        viewModel.FilteredMeasures,
                        OnMeasureSelected,
                        false
                        );

                    if (!isBottomBarInitialized)
                    {
                        SetupButtomBar();
                        isBottomBarInitialized = true;
                    }

                    // Busy is cleared only after the list and bottom bar are ready, and this
                    // happens again on each appearance.
                    viewModel.IsBusy = false;

                    if (viewModel.IsBottomBarVisible)
                    {
                        BottomBar.Enable(true);
                    }
                }
                );
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Locks the page while it is hidden; the next OnAppearing load unlocks it.
            viewModel.IsBusy = true;

            if (viewModel.IsBottomBarVisible)
            {
                BottomBar.Enable(false);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (DeviceInfoManager.IsIphoneX())
            {
                // Width greater than height means landscape, e.g. 812 by 375 gives 40 on each
                // side, while portrait resets the margin to 0.
                gridContent.Margin = width > height ? new Thickness(MARGIN_IPHONEX, 0, MARGIN_IPHONEX, 0) : new Thickness(0);
            }
        }

        private void OnMeasureSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            object item = eventArgs.SelectedItem;
            // Selections that are not RRiskAssessmentMeasure are ignored.
            if (item is RRiskAssessmentMeasure measure)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;

                    if (viewModel.IsBottomBarVisible)
                    {
                        BottomBar.Enable(false);
                    }

                    await Task.Delay(100);

                    // After this load, MeasureObjectId is null when the measure could not be
                    // found.
                    await viewModel.LoadMeasure(measure.id);

                    if (viewModel.MeasureObjectId != null)
                    {
                        // On success busy stays set; it is cleared again by OnAppearing when the
                        // user returns.
                        await Navigation.PushAsync(new MeasurePage(viewModel.MeasureObjectId, null, "common", 1));
                    }
                    else
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.Error, viewModel.MeasureNotFound, viewModel.Ok);
                        // Deselecting lets the same row be tapped again after the alert.
                        listSelectionOverlayContentView.DeselectListItem();
                        viewModel.IsBusy = false;
                    }
                });
            }
        }

        private void OnAddMeasure()
        {
            // Nothing happens unless the node id parses as an integer, which MeasurePage receives.
            if (int.TryParse(viewModel.Node.id, out int idNumber))
            {
                Device.BeginInvokeOnMainThread(async () =>
               {
                   if (viewModel.IsBottomBarVisible)
                   {
                       BottomBar.Enable(false);
                   }

                   viewModel.IsBusy = true;

                   await Task.Delay(100);

                   // Finds the place whose pId equals the node's plId as a string; with no match,
                   // a null objectId is passed on.
                   RPlace plEntity = DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.pId == viewModel.Node.plId.ToString());

                   MeasurePage measurePage = new MeasurePage("", null, "gbu", idNumber, false, plEntity?.objectId);
                   // The view model is told when the new measure's upload finishes.
                   measurePage.SetUploadFinishedCallback(viewModel.OnMeasureCreated);
                   await Navigation.PushAsync(measurePage);
               });
            }
        }
    }
}
