/*
 * Login page that starts authentication and data downloads through an AuthViewModel and shows each
 * download's progress as a row in a list. The constructor passes the two completion callbacks to
 * the view model. StartDownload has the view model prepare its task lists, then RunDownload
 * attaches SetSingleTaskUIResult to each task, adds rows via SetupUI, awaits all tasks and
 * finishes only if every one succeeded. Any failure goes to HandleDownloadFailed, which clears the
 * rows and fills the error message. Retry repeats the same prepare-then-run order with the stored
 * isUserForcedDownload flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Manager.Api;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.Login.Views;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthPage : ContentPage
    {
        /// <summary>
        /// Applied only on iPhone X: to left and right in landscape, to the top in portrait.
        /// </summary>
        private const double MARGIN_IPHONE_X = 30;
        private const int MAX_NUM_SHOWN_ENTRIES = 5;
        private const float ENTRY_ANIMATION_LENGTH = 0.25f;

        private readonly AuthViewModel viewModel;

        /// <summary>
        /// Holds the last StartDownload argument so OnRetryDownload reruns the same branch of
        /// RunDownload.
        /// </summary>
        private bool isUserForcedDownload;

        /// <summary>
        /// OnDownloadComplete is also invoked from this page with false, when a download throws out
        /// of StartDownload or the user cancels.
        /// </summary>
        public AuthPage(Action<bool, string> onAuthenticationComplete, Action<bool> onDownloadComplete)
        {
            InitializeComponent();
            viewModel = new AuthViewModel();
            BindingContext = viewModel;
            viewModel.OnAuthentificationComplete = onAuthenticationComplete;
            viewModel.OnDownloadComplete = onDownloadComplete;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so it never leaves this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (DeviceInfoManager.IsIphoneX())
            {
                gridRoot.Margin = width > height ? new Thickness(MARGIN_IPHONE_X, 0, MARGIN_IPHONE_X, 0) : new Thickness(0, MARGIN_IPHONE_X, 0, 0);
            }

            // Columns are rebuilt on every size change: portrait gets one 100-star column,
            // landscape gets the 50-star definition added twice.
            gridSammy.ColumnDefinitions.Clear();
            if (height > width)
            {
                var columnDef = new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) };
                gridSammy.ColumnDefinitions.Add(columnDef);
            }
            else
            {
                var columnDef = new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) };
                gridSammy.ColumnDefinitions.Add(columnDef);
                gridSammy.ColumnDefinitions.Add(columnDef);
            }
        }

        public void AuthenticateByUser(MUser user)
        {
            // Not awaited: the call returns before authentication ends, and the outcome reaches
            // the caller only through the view model.
            Task.Run(async () => await viewModel.AuthenticateByUser(user));
        }

        public void AuthenticateByLogin(string url, string username, string password)
        {
            Task.Run(async () => await viewModel.AuthenticateByLogin(url, username, password));
        }

        public void AuthenticateByQRCode(QRCodeLogin qrCodeLogin)
        {
            Task.Run(async () => await viewModel.AuthenticateByQRCode(qrCodeLogin));
        }

        /// <summary>
        /// With unsent queue items, a modal QueueItemListPage receives finished instead of it being
        /// called here, and the status becomes "HandleQueue". Otherwise finished is invoked at once
        /// and its task is not awaited.
        /// </summary>
        public async Task CheckQueueItems(Func<Task> finished)
        {
            if (QueueManager.GetNotUploadedQueueItems().Any())
            {
                var queueItemListPage = new QueueItemListPage(finished);
                await Navigation.PushModalAsync(queueItemListPage);
                viewModel.Status = "HandleQueue";
            }
            else
            { 
                finished?.Invoke();
            }
        }

        /// <summary>
        /// Exceptions that RunDownload does not catch itself, or that PrepareDownload throws, are
        /// logged as fatal. An alert is shown, and confirming it reports false through
        /// OnDownloadComplete.
        /// </summary>
        public async Task StartDownload(bool userForced = false)
        {
            try
            {
                isUserForcedDownload = userForced;
                viewModel.PrepareDownload(userForced);

                await RunDownload(userForced);
            }
            catch (Exception ex)
            {
                SentryService.LogInfo(ex.Message, SentryLevel.Fatal);
                DependencyService.Get<IMessageHelper>()
                                 .DisplayAlert(viewModel.LabelError, ex.Message, viewModel.LabelOk, null, confirmed => viewModel.OnDownloadComplete(false));
            }
        }

        private void HandleDownloadFailed(IEnumerable<Tuple<Task<SamResponse>, DownloadItem>> downloadTuples)
        {
            viewModel.IsDownloading = false;
            viewModel.IsErrorMessageVisible = true;
            // A task counts as failed if canceled, faulted, or completed with Success false.
            // Short-circuiting means Result is read only for tasks in neither of the first two
            // states.
            var errorTasks = downloadTuples.Where(t => t.Item1.Status == TaskStatus.Canceled || t.Item1.Status == TaskStatus.Faulted || !t.Item1.Result.Success).ToArray();

            slDownloadedItems.Children.Clear();
            // With three tasks of which one faulted, described "Users", the text is "1 Downloads
            // failed: \n Users".
            viewModel.ErrorMessage = $"{errorTasks.Count()} Downloads failed: \n" + " " +
                                      $"{string.Join(" | ", errorTasks.Select(x => x.Item2.Description))}";
        }

        /// <summary>
        /// Runs as a task continuation, so it is not tied to a particular thread.
        /// </summary>
        private void SetSingleTaskUIResult(Task<SamResponse> task, DownloadItem uiItem)
        {
            // Set before the outcome is checked, so canceled, faulted or null tasks still show as
            // done but unsuccessful.
            uiItem.IsComplete = true;
            if (task != null && task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                uiItem.IsSuccess = task.Result.Success;

                // Every completed task with a result adds the task count, capped at 10, while
                // Progress is at most 80. With 4 tasks from 0 it goes 4, 8, 12, 16. With 25 tasks
                // it rises by 10 to 90 and then stops.
                if (viewModel.Progress <= 80)
                {
                    var itemCount = viewModel.DownloadTasks.Count;
                    viewModel.Progress += itemCount > 10 ? 10 : itemCount;
                }
            }
            else
            {
                uiItem.IsSuccess = false;
            }
        }

        private async Task RunDownload(bool isUserForced)
        {
            // The progress frame is hidden for user-forced downloads.
            viewModel.IsLoadingProgressFrameVisible = !isUserForced;
            viewModel.IsErrorMessageVisible = false;
            viewModel.IsDownloading = true;

            switch (isUserForced)
            {
                case false:
                {
                    // With no tasks there is nothing to show, so the download finishes straight
                    // away.
                    if (!viewModel.DownloadTasks.Any())
                    {
                        await viewModel.FinishDownload();
                        return;
                    }

                    try
                    {
                        foreach (var (task, uiItem) in viewModel.DownloadTasks)
                    {
                        // The continuation is not awaited; it updates its row whenever that task
                        // ends, independent of the WhenAll below.
                        task.ContinueWith((t) => SetSingleTaskUIResult(t, uiItem));
                    }


                    SetupUI(viewModel.DownloadTasks.Select(t => t.Item2));

                    // WhenAll throws if any task faulted or was canceled, which lands in the
                    // catch. The count check then catches tasks that completed with Success false.
                    await Task.WhenAll(viewModel.DownloadTasks.Select(x => x.Item1));
                    if (viewModel.DownloadTasks.Count(t => t.Item1.Status == TaskStatus.RanToCompletion && t.Item1.Result.Success) !=
                        viewModel.DownloadTasks.Count)
                        {
                            HandleDownloadFailed(viewModel.DownloadTasks);
                            return;
                        }

                        await viewModel.FinishDownload();
                    }
                    catch (Exception)
                    {
                        HandleDownloadFailed(viewModel.DownloadTasks);
                        return;
                    }

                    break;
                }
                default: // show inspection downloads
                    // User-forced branch: without an offline container it finishes immediately.
                    if (viewModel.OfflineModeTaskContainer == null)
                {
                    await viewModel.FinishDownload();
                    return;
                }
                try
                {
                    // setup offline mode items
                    foreach (var (task, uiItem) in viewModel.OfflineModeTaskContainer.DownloadTasks.Select(x => x.Item1))
                    {
                        // Each container entry pairs a (task, DownloadItem) tuple in Item1 with an
                        // optional action in Item2.
                        task.ContinueWith((t) => SetSingleTaskUIResult(t, uiItem));
                    }

                    SetupUI(viewModel.OfflineModeTaskContainer.DownloadTasks.Select(x => x.Item1.Item2));

                    await Task.WhenAll(viewModel.OfflineModeTaskContainer.DownloadTasks.Select(x => x.Item1.Item1));
                    if (viewModel.OfflineModeTaskContainer.DownloadTasks.Count(t => t.Item1.Item1.Status == TaskStatus.RanToCompletion && t.Item1.Item1.Result.Success) !=
                        viewModel.OfflineModeTaskContainer.DownloadTasks.Count)
                    {
                        HandleDownloadFailed(viewModel.OfflineModeTaskContainer.DownloadTasks.Select(x => x.Item1));
                        return;
                    }

                    // These actions run only after every offline download succeeded, in list
                    // order.
                    foreach (var get in viewModel.OfflineModeTaskContainer.DownloadTasks)
                    {
                        get.Item2?.Invoke();
                    }

                    // setup inspection downloads
                    if (viewModel.DownloadTasks.Any())
                    {
                        // Inspection downloads start their UI only after offline ones are done.
                        // Failures here report only the inspection tasks.
                        try
                        {
                            foreach (var (task, uiItem) in viewModel.DownloadTasks)
                            {
                                task.ContinueWith((t) => SetSingleTaskUIResult(t, uiItem));
                            }


                            SetupUI(viewModel.DownloadTasks.Select(t => t.Item2));

                            await Task.WhenAll(viewModel.DownloadTasks.Select(x => x.Item1));
                            if (viewModel.DownloadTasks.Count(t => t.Item1.Status == TaskStatus.RanToCompletion && t.Item1.Result.Success) !=
                                viewModel.DownloadTasks.Count)
                            {
                                HandleDownloadFailed(viewModel.DownloadTasks);
                                return;
                            }

                            // Separate tasks are factories: each is started and awaited one at a
                            // time, in order. Awaiting the ContinueWith task waits for the row
                            // update, but a faulted subtask does not throw here. It only marks its
                            // row unsuccessful.
                            SetupUI(viewModel.InspectionSeparateTasks.Select(x => x.Item2));
                            foreach (var inspectionSubTask in viewModel.InspectionSeparateTasks)
                            {
                                await inspectionSubTask.Item1().ContinueWith((x) => SetSingleTaskUIResult(x, inspectionSubTask.Item2));
                            }
                        }

                        catch (Exception)
                        {
                            HandleDownloadFailed(viewModel.DownloadTasks);
                            return;
                        }
                    }

                    // Reached when offline downloads succeeded and inspection downloads either do
                    // not exist or all succeeded.
                    await viewModel.FinishDownload();
                }

                catch (Exception)
                {
                    // The outer catch reports failure over the offline tasks only.
                    HandleDownloadFailed(viewModel.OfflineModeTaskContainer.DownloadTasks.Select(x => x.Item1));
                    return;
                }

                break;
            }
        }

        private void SetupUI(IEnumerable<DownloadItem> items)
        {
            foreach (var item in items)
            {
                var downloadItemView = new DownloadItemView
                {
                    BindingContext = item
                };

                // Inserting at Count appends, so rows keep the order of the items.
                var insertIndex = slDownloadedItems.Children.Count;
                slDownloadedItems.Children.Insert(insertIndex, downloadItemView);
            }
        }

        /// <summary>
        /// Clamps t to the range 0 to 1. For example, a=0, b=10, t=1.5 gives 10, and t=0.3 gives 3.
        /// </summary>
        private double Lerp(double a, double b, double t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }

        private void OnCancelDownload(object sender, EventArgs eventArgs)
        {
            viewModel.IsErrorMessageVisible = false;
            // Posted to the main thread; the callback may be null.
            MainThread.BeginInvokeOnMainThread(() => { viewModel.OnDownloadComplete?.Invoke(false); });
        }

        private void OnRetryDownload(object sender, EventArgs eventArgs)
        {
            // Hides the error, waits 100 ms, then prepares and runs again in the same forced or
            // normal mode.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                viewModel.IsErrorMessageVisible = false;
                await Task.Delay(100);
                viewModel.PrepareDownload(isUserForcedDownload);
                await RunDownload(isUserForcedDownload);
            });
        }

        private void OnStartConnectivityTest(object sender, EventArgs eventArgs)
        {
        }

        private async Task OnCloseConnectivityTestPage()
        {
            // Closes the topmost modal page on this page's navigation stack.
            await Navigation.PopModalAsync();
        }
    }
}
