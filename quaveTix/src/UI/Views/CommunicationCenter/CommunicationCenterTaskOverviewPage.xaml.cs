/*
 * Shows the user's communication-center tasks in an embedded list overlay and lets them open a
 * task's detail page or answer it. The list loads through the view model on first appearance, and
 * again whenever the refresh item in the bottom bar is used. Confirming or declining a task
 * usually uploads the answer at once. Confirming a checkup response first shows a feedback grid,
 * and that grid's two buttons finish the upload with or without feedback confirmation. While work
 * runs or the feedback prompt is open, the view model's IsBusy and IsFeedbackGridVisible flags
 * block further selections and answers, and the bottom bar is disabled. After each upload, the
 * module page at the root of the flyout's navigation stack is told to refresh its task item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.CommunicationCenter;
using quaveTix.UI.Views.CommunicationCenter.Templates;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CommunicationCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationCenterTaskOverviewPage : SEContentPage
    {
        private readonly CommunicationCenterTaskOverviewViewModel viewModel;
        /// <summary>
        /// Set on the first appearance, so the list loads automatically only once; later reloads
        /// come from the bottom bar.
        /// </summary>
        private bool paegAlreadyAppeared;
        private readonly ListSelectionOverlayContentView listSelectionOverlayContentView;
        private readonly DataTemplateSelector taskTemplateSelector;

        public CommunicationCenterTaskOverviewPage() : base(true, true)
        {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();
            viewModel = new CommunicationCenterTaskOverviewViewModel();
            BindingContext = viewModel;
            // The overlay renders into gridList from the XAML. Auto-hide, borders, toolbar and
            // search bar are switched off below, so it acts as a plain embedded list.
            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridList);
            taskTemplateSelector = new CommunicationCenterTaskTemplateSelector();

            Title = viewModel.LabelTasks;

            listSelectionOverlayContentView.EnableAutoHide(false);
            listSelectionOverlayContentView.ShowBorders(false);
            listSelectionOverlayContentView.ShowToolbar(false);
            listSelectionOverlayContentView.ShowSearchBar(false);

            listSelectionOverlayContentView.SetItemTemplate(ref taskTemplateSelector);

            SetupBottomBar();
        }

        private void SetupBottomBar()
        {
            BottomBar.AddAsyncItem("ic_cached_black_24dp", UpdateList);

            // Stays disabled until the first load in UpdateList re-enables it.
            BottomBar.Enable(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!paegAlreadyAppeared)
            {
                // The load is dispatched because OnAppearing cannot await. The flag is set right
                // away, so a second appearance does not start another load.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await UpdateList();
                });

                paegAlreadyAppeared = true;
            }
        }

        private async Task UpdateList()
        {
            BottomBar.Enable(false);

            // OnConfirmTask is passed as the callback that the loaded items use for their confirm
            // and decline actions.
            await viewModel.LoadTasks(OnConfirmTask);

            listSelectionOverlayContentView.InitializeAndShow(viewModel.LabelTasks, viewModel.Items, OnTaskSelected);

            BottomBar.Enable(true);
        }

        private void OnTaskSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Ignores selections while another action runs or while the feedback prompt awaits an
            // answer.
            if (viewModel.IsBusy || viewModel.IsFeedbackGridVisible)
            {
                return;
            }

            var selectedItem = eventArgs.SelectedItem;

            if (selectedItem is CommunicationCenterTaskItem item)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        viewModel.IsBusy = true;
                        BottomBar.Enable(false);

                        await Task.Delay(100);

                        await Navigation.PushAsync(new CommunicationCenterTaskPage(item.Task.ObjectId));
                    }
                    catch (Exception ex)
                    {
                        // On failure an error alert is shown and the message is logged; the busy
                        // flag and bottom bar are restored below in both cases.
                        DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.MessageErrorWhileLoadingData, viewModel.LabelOk);
                        Logger.WriteLine(ex.Message);
                    }

                    viewModel.IsBusy = false;
                    BottomBar.Enable(true);
                });
            }
        }

        private void OnConfirmTask(CommunicationCenterTaskItem item, bool confirmed)
        {
            if (viewModel.IsBusy || viewModel.IsFeedbackGridVisible)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Stored on the view model so the feedback button handlers can upload the same
                // item and answer later.
                viewModel.Item = item;
                viewModel.IsTaskConfirmed = confirmed;

                // A confirmed checkup response shows the feedback grid with the step-2 hint and
                // warning, then waits for a button. A decline or a non-checkup task uploads
                // immediately with feedbackConfirmed false.
                if (item.Task.IsCheckupResponse && confirmed)
                {
                    viewModel.FeedbackMessage1 = item.CustomLabelTasksOfferedResponseStep2Hint;
                    viewModel.FeedbackMessage2 = item.CustomLabelTasksOfferedResponseStep2Warning;

                    viewModel.IsFeedbackGridVisible = true;
                }
                else
                {
                    await UploadTask(item, confirmed, false);
                }                
            });
        }

        private async Task UploadTask(CommunicationCenterTaskItem item, bool confirmed, bool feedbackConfirmed)
        {
            BottomBar.Enable(false);

            viewModel.IsBusy = true;
            // Hiding the grid here lifts the selection guard once IsBusy is cleared at the end.
            viewModel.IsFeedbackGridVisible = false;

            await Task.Delay(100);
            await viewModel.UploadTask(item, confirmed, feedbackConfirmed);

            try
            {
                // Follows MainPage, then the flyout's Detail, then the root of its navigation
                // stack. If any step does not match, nothing is refreshed; First() throws on an
                // empty stack, which the catch logs.
                if (Xamarin.Forms.Application.Current.MainPage is FlyoutPage flyoutPage
                    && flyoutPage.Detail is NavigationPage navigationPage
                    && navigationPage.Navigation.NavigationStack.First() is ModulePage modulePage)
                {
                    modulePage.UpdateTaskItem();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }

            BottomBar.Enable(true);
            viewModel.IsBusy = false;
        }

        /// <summary>
        /// Feedback grid's confirm button: uploads the stored item and answer with
        /// feedbackConfirmed true.
        /// </summary>
        private void OnConfirmFeedback(object sender, EventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await UploadTask(viewModel.Item, viewModel.IsTaskConfirmed, true);                
            });
        }

        /// <summary>
        /// Feedback grid's decline button: uploads the same stored answer, but with
        /// feedbackConfirmed false.
        /// </summary>
        private void OnDeclineFeedback(object sender, EventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await UploadTask(viewModel.Item, viewModel.IsTaskConfirmed, false);
            });
        }
    }
}
