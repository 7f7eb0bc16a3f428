/*
 * Static helpers that drive Xamarin.Forms navigation on the main thread. They clear every modal
 * and pushed page back to the root, push a page chosen by a type string onto the flyout's detail
 * stack, and read the topmost page of that stack. PopAllPagesFromStack works with ModulePage
 * through its static PageLoadedTaskCompletionSource. It replaces that source before waiting on it,
 * so whatever completes the new source releases the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.UI;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Measures;
using quaveTix.UI.Views.Training.Overview;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Manager.UI
{
    public static class NavigationManager
    {
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public static async Task<bool> PopAllPagesFromStack(NavigationPage navigationPage)
        {
            // The result goes through this source so the returned task finishes only after all the
            // main-thread work, including the wait for the module page, is done.
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The count is read once at loop start, so exactly that many modal pages are
                // popped, without animation.
                for (int x = navigationPage.Navigation.ModalStack.Count; x > 0; x--)
                {
                    await navigationPage.Navigation.PopModalAsync(false);
                }
                // This must be read before PopToRootAsync, because afterwards CurrentPage is the
                // root. If a ModulePage is already showing, no load is awaited.
                bool needToWaitForModulePageLoad = navigationPage.CurrentPage is ModulePage ? false : true;
                await navigationPage.PopToRootAsync(false);
                if (needToWaitForModulePageLoad)
                {
                    Logger.WriteLine("---------->>>> wait for module page after popToRoot <<<<-------------");
                    // A fresh source is assigned before waiting, so a completion left over from an
                    // earlier load cannot satisfy this wait.
                    ModulePage.PageLoadedTaskCompletionSource = new TaskCompletionSource<bool>();
                    // After 10000 ms the token cancels the source. The await then throws instead
                    // of completing, SetResult is skipped, and the exception surfaces from the
                    // main-thread await.
                    var cts = new CancellationTokenSource(10000);
                    var ct = cts.Token;

                    // cancel the task if the token is canceled
                    var pageLoadedTaskCompletionSource = ModulePage.PageLoadedTaskCompletionSource;
                    ct.Register(() => pageLoadedTaskCompletionSource.TrySetCanceled());

                    // wait for result
                    await ModulePage.PageLoadedTaskCompletionSource.Task;
                }
                taskCompletionSource.SetResult(true);
            });
            return await taskCompletionSource.Task;
        }


        public static void AddPageToRootNavigationStack(FlyoutPage masterDetailPage, string objectId, string type)
        {
            // The returned task is discarded, so the caller continues before the push finishes and
            // does not observe exceptions raised inside the lambda.
            _ = MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Add page to navigation stack
                if (masterDetailPage.Detail is NavigationPage masterDetailPageNavigationPage && masterDetailPageNavigationPage.CurrentPage is ModulePage modulePage)
                {
                    switch (type)
                    {
                        case "MeasurePage":
                            await modulePage.EnableLoadingState(true);
                            // When no record is found, or the database instance is null, area
                            // becomes null and areaId falls back to 1.
                            var measureModel = DBManager.GetInstance()?.Find<quaveTix.Models.Measures.RMeasureDetail>(objectId);
                            await modulePage.Navigation.PushAsync(
                                new MeasurePage(
                                    measureObjectId: objectId,
                                    area: measureModel?.area,
                                    areaId: measureModel?.areaId??1
                                    )
                                );
                            await modulePage.EnableLoadingState(false);
                            break;
                        case "TrainingOverviewPageV2":
                            await modulePage.EnableLoadingState(true);
                            await modulePage.Navigation.PushAsync(new TrainingOverviewPageV2());
                            await modulePage.EnableLoadingState(false);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Never returns null. A new empty Page stands in when parent is null, MainPage is not a
        /// FlyoutPage, or the detail stack is empty.
        /// </summary>
        public static Page GeLastPageFromNavStack(SAM parent)
        {
            Page page = new Page();
            if (parent != null)
            {
                if (parent.MainPage is FlyoutPage mainFlyoutPage)
                {
                    var navigationStack = mainFlyoutPage.Detail?.Navigation?.NavigationStack;
                    if (navigationStack != null && navigationStack.Any())
                    {
                        page = navigationStack.LastOrDefault() ?? new Page();
                    }
                }
            }
            return page;
        }

    }
}
