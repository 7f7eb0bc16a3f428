/*
 * Sets up the Xamarin.Forms application: construction resets the local database when the installed
 * app version differs from the remembered one, then shows the login method page; start launches
 * App Center and restores the persisted app mode. An idle-timeout scheme runs through shared
 * static state. ResetTimeout stores a deadline from the AP_Timeout minutes, and CheckTimeout
 * compares against it on resume and on each StartTimeoutCheckIfRequired tick. On expiry it either
 * logs out or opens a 30-second countdown alert whose handle and counter live in static fields.
 * Logout clears the login properties and rebuilds the navigation at the login page, and the last
 * region opens push notifications and external links after the user confirms a dialog.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Version.Plugin;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Manager.data.push;
using quaveTix.Manager.UI;
using quaveTix.Models.Labels;
using quaveTix.Models.Push;
using quaveTix.UI;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Login;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SAM : Application
    {
        /// <summary>
        /// True when the app has gone to background or was terminated, otherwise false
        /// </summary>
        public static bool AppWasInBackground = false;

        /// <summary>
        /// Seconds the countdown alert starts at; StartTimeoutCheckIfRequired lowers it by one per
        /// tick, so logout follows about 30 ticks after the alert opens.
        /// </summary>
        private const int RESET_TIMEOUT_TIME = 30;
        /// <summary>
        /// Seconds between deadline checks while no countdown alert is visible.
        /// </summary>
        private const int TIMEOUT_INTERVAL = 10;
        /// <summary>
        /// True while the countdown alert is open; it switches the check loop to one-second ticks
        /// and is cleared by logout, by Cancel and by OnSleep.
        /// </summary>
        private static bool _isTimeoutAlertVisible;
        private static int _resetTimeoutTimer;
        /// <summary>
        /// Dialog handle handed back by IMessageHelper, used to rewrite the countdown text and to
        /// dismiss the dialog on sleep.
        /// </summary>
        private static object _timeoutAlertDialogObject;

        public const string APP_STATE_RESUMED = "OnResume";
        public const string APP_STATE_SLEEP = "OnSleep";
        /// <summary>
        /// AppStateChanged is raised only while this is true, and only once per transition, since
        /// each side first checks AppWasInBackground.
        /// </summary>
        public static bool ListenForAppBackgroundEvents;
        public static Action<string> AppStateChanged;

        public SAM()
        {
            InitializeComponent();
            // Production is the default here; CheckMode in OnStart replaces it with a persisted
            // mode when one exists.
            GlobalSettings.CurrentMode = GlobalSettings.MODE_PROD;
            var localSettingMgr = new LocalSettingManager();
            // "0" means no version was remembered yet, which is the first launch. On any later
            // launch with a different app version the database is reset once and the new version
            // is remembered.
            var rememberedVersion = localSettingMgr.GetLocalValue("version", "0");
            if (rememberedVersion == "0")
            {
                localSettingMgr.SetLocalValue("version", CrossVersion.Current.Version);
            }
            else if (!CrossVersion.Current.Version.Equals(rememberedVersion))
            {
                DBManager.Reset();
                localSettingMgr.SetLocalValue("version", CrossVersion.Current.Version);
            }

            Logger.WriteLine($"OSVersion {Environment.OSVersion}");
            Logger.WriteLine($"Available logical processors {Environment.ProcessorCount}");
            SetupMainPage();
        }

        private void SetupMainPage()
        {
            try
            {
                // Same login page that Logout installs, but built with false here and true there.
                MainPage = new NavigationPage(new LoginMethodSelectionPage(false))
                {
                    BarBackgroundColor = Colors.SAM_CDC,
                    BarTextColor = Color.White
                };
            }
            catch (System.InvalidOperationException e)
            {
                // Only this exception type is caught; MainPage then stays unset.
                Logger.WriteLine(" GetMainPage: " + e, "SAM", "SetupMainPage");
            }
        }

        private async Task CheckMode()
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey("appMode"))
                {
                    Logger.WriteLine(" does not contain mode.Create property");
                    // On first start the current mode, production from the constructor, is stored
                    // and saved so later starts read it back.
                    Application.Current.Properties.Add("appMode", GlobalSettings.CurrentMode);
                    await SavePropertiesAsync();
                }

                else
                {
                    var o = Application.Current.Properties["appMode"];
                    // A value that cannot be converted to int lands in the catch below and leaves
                    // the constructor's mode in place.
                    GlobalSettings.CurrentMode = Convert.ToInt32(o);
                    Logger.WriteLine("appMode: " + GlobalSettings.CurrentMode);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("Error while checking current app-mode " + e);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The AppWasInBackground check keeps a resume without a preceding sleep from raising
            // the event.
            if (AppWasInBackground && ListenForAppBackgroundEvents)
            {
                AppStateChanged?.Invoke(APP_STATE_RESUMED);
            }

            CheckBleAvailability();

            var loggedIn = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn");
            var timeoutEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_TimeoutEnabled");
            if (loggedIn && timeoutEnabled)
            {
                // A resume before the deadline pushes it forward from now. With a 15-minute
                // timeout and a deadline of 10:15, resuming at 10:10 sets 10:25, while resuming at
                // 10:20 logs out.
                if (!CheckTimeout())
                {
                    ResetTimeout();
                }
            }

            // Cleared only after the timeout check, so an expired session found on resume is
            // logged out directly instead of getting the countdown alert.
            AppWasInBackground = false;
            // Started on the main thread without being awaited, so OnResume returns before the
            // refresh finishes.
            MainThread.InvokeOnMainThreadAsync(async () => await CommunicationCenterManager.Instance.UpdateCommunicationCenter(false));
        }

        protected override async void OnStart()
        {
            base.OnStart();
            AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>", typeof(Analytics), typeof(Crashes));
            // App Center analytics and crash reporting are started before the mode check is
            // awaited.
            await CheckMode();
        }

        private void CheckBleAvailability()
        {
            try
            {
                DependencyService.Get<IBluetoothHelper>().CheckBluetoothAvailability();
            }
            catch (Exception e)
            {
                // A failing platform helper, for example on a device without BLE, is only logged
                // and the resume continues.
                Logger.WriteLine(" -> Device does not support ble " + e);
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            if (!AppWasInBackground && ListenForAppBackgroundEvents)
            {
                AppStateChanged?.Invoke(APP_STATE_SLEEP);
            }

            // The countdown alert is closed on sleep; if the deadline is still past on resume,
            // CheckTimeout sees AppWasInBackground and logs out instead of reopening it.
            if (_isTimeoutAlertVisible)
            {
                _isTimeoutAlertVisible = false;
                DependencyService.Get<IMessageHelper>().DismissAlertDialog(_timeoutAlertDialogObject);
            }

            AppWasInBackground = true;
        }

        /// <summary>
        /// Self-rescheduling check loop: each timer callback returns false so it fires once, and
        /// each run schedules the next only while the user is logged in.
        /// </summary>
        public static void StartTimeoutCheckIfRequired()
        {
            var loggedIn = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn");
            var timeoutEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_TimeoutEnabled");
            if (loggedIn && timeoutEnabled)
            {
                if (_isTimeoutAlertVisible)
                {
                    // The counter is lowered before display: the alert opens showing 30, the first
                    // tick shows 29, and the tick that shows 0 calls Logout.
                    var message = $"{Localize.GetString("common_message_auto_logout_in")} {--_resetTimeoutTimer} {Localize.GetString("common_label_seconds")}.";
                    DependencyService.Get<IMessageHelper>().SetAlertDialogMessage(_timeoutAlertDialogObject, message);

                    if (_resetTimeoutTimer < 1)
                    {
                        Logout();
                    }

                    if (ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn"))
                    {
                        // While the alert is up the loop ticks every second to drive the
                        // countdown.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            StartTimeoutCheckIfRequired();
                            return false;
                        });
                    }
                }
                else
                {
                    CheckTimeout();
                    
                    if (ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn"))
                    {
                        // One second when CheckTimeout has just opened the alert, otherwise
                        // TIMEOUT_INTERVAL seconds.
                        Device.StartTimer(TimeSpan.FromSeconds(_isTimeoutAlertVisible ? 1 : TIMEOUT_INTERVAL), () =>
                        {
                            StartTimeoutCheckIfRequired();
                            return false;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the deadline has passed and either logout or the countdown alert
        /// was started. Returns false before the deadline, when no DateTime deadline is stored, or
        /// when an AuthPage tops the modal stack, which leaves everything untouched.
        /// </summary>
        public static bool CheckTimeout(bool pushLoginPage = true)
        {
            // A missing deadline is created from AP_Timeout first, so the first check after login
            // starts the clock instead of expiring.
            if (!ApplicationPropertyManager.Instance.IsPropertyPresent("AP_TimeoutDateTime"))
            {
                ResetTimeout();
            }

            var timeoutObj = ApplicationPropertyManager.Instance.GetPropertyValue("AP_TimeoutDateTime");
            if (timeoutObj is DateTime timeout)
            {
                if (DateTime.Now > timeout)
                {
                    var isAuthPageDisplayed = false;

                    if (Current?.MainPage is NavigationPage modeSelectionNavigationPage)
                    {
                        if (modeSelectionNavigationPage.Navigation?.ModalStack != null && modeSelectionNavigationPage.Navigation.ModalStack.Any())
                        {
                            if (modeSelectionNavigationPage.Navigation.ModalStack.LastOrDefault() is AuthPage)
                            {
                                return false;
                            }
                        }

                        if (modeSelectionNavigationPage.Navigation?.NavigationStack != null &&
                            modeSelectionNavigationPage.Navigation.NavigationStack.Any())
                        {
                            // The login flow counts as shown when the root of the main navigation
                            // stack is the login method page.
                            isAuthPageDisplayed = modeSelectionNavigationPage.Navigation.NavigationStack.FirstOrDefault() is LoginMethodSelectionPage;
                        }
                    }

                    // If app is not visible (Login page is visible) or app was in background (already logged out)
                    if (AppWasInBackground || isAuthPageDisplayed)
                    {
                        Logout(pushLoginPage);
                    }
                    else
                    {
                        // The timeout alert is only displayed if the app is visible
                        _isTimeoutAlertVisible = true;
                        _resetTimeoutTimer = RESET_TIMEOUT_TIME;
                        // The confirm button carries the logout label and Cancel keeps the
                        // session; the dialog handle arrives through
                        // OnAlertDialogObjectInstantiated.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            var message = $"{Localize.GetString("common_message_auto_logout_in")} {_resetTimeoutTimer} {Localize.GetString("common_label_seconds")}.";
                            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_attention"), message, LabelManager.Instance.GetLabel<RCommonLabels>("UserLogout", false),
                                Localize.GetString("Cancel"), OnTimeoutAlertDialogClosed, false, false,
                                null, null, OnAlertDialogObjectInstantiated);
                        });
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only for a logged-in user. A positive double AP_Timeout in minutes sets the
        /// deadline, so 15.0 at 10:00 gives 10:15. A missing, non-double or non-positive value
        /// removes all three timeout properties instead.
        /// </summary>
        public static void ResetTimeout()
        {
            if (ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn"))
            {
                var timeout = ApplicationPropertyManager.Instance.GetPropertyValue("AP_Timeout");
                if (timeout is double timeoutInMinutes)
                {
                    if (timeoutInMinutes > 0)
                    {
                        var timeoutDate = DateTime.Now.Add(TimeSpan.FromMinutes(timeoutInMinutes));
                        ApplicationPropertyManager.Instance.SetPropertyValue("AP_TimeoutDateTime", timeoutDate);
                        return;
                    }
                }

                ApplicationPropertyManager.Instance.RemoveProperty("AP_TimeoutEnabled");
                ApplicationPropertyManager.Instance.RemoveProperty("AP_Timeout");
                ApplicationPropertyManager.Instance.RemoveProperty("AP_TimeoutDateTime");
            }
        }

        private static void OnAlertDialogObjectInstantiated(object alertDialogObject)
        {
            // Kept so the countdown text can be updated and the dialog dismissed later.
            _timeoutAlertDialogObject = alertDialogObject;
        }

        private static void OnTimeoutAlertDialogClosed(bool confirmed)
        {
            // Confirmed means the logout button was pressed.
            if (confirmed)
            {
                Logout();
            }
            else
            {
                // A fresh deadline plus the cleared flag sends the next loop tick back to
                // CheckTimeout and the longer interval.
                ResetTimeout();
                _isTimeoutAlertVisible = false;
            }
        }

        /// <summary>
        /// Runs on the main thread without being awaited, so callers return before properties are
        /// cleared or pages change; with pushLoginPage false only the properties and the alert flag
        /// are cleared.
        /// </summary>
        public static void Logout(bool pushLoginPage = true)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    _isTimeoutAlertVisible = false;
                    ClearLoginProperties();

                    if (pushLoginPage)
                    {
                        DependencyService.Get<IMessageHelper>().DismissAllAlertDialogs();
                        // Short pause after dismissing dialogs before the navigation stacks are
                        // changed.
                        await Task.Delay(100);

                        NavigationPage navigationPage;
                        // Inside a flyout the pages live on the detail navigation page.
                        if (Current.MainPage is FlyoutPage masterDetailPage && masterDetailPage.Detail != null)
                        {
                            navigationPage = masterDetailPage.Detail as NavigationPage;
                        }
                        else
                        {
                            navigationPage = Current.MainPage as NavigationPage;
                        }

                        if (navigationPage != null)
                        {
                            if (navigationPage.Navigation?.ModalStack != null)
                            {
                                var stackCount = navigationPage.Navigation.ModalStack.Count;
                                // A modal page is no child of the navigation page, so RemovePage
                                // would throw for it; each pass pops the top one instead, and the
                                // count taken up front bounds the number of passes while the stack
                                // shrinks.
                                for (var i = 0; i < stackCount; i++)
                                {
                                    await navigationPage.Navigation.PopModalAsync();
                                }
                            }
                            if (navigationPage.Navigation?.NavigationStack != null)
                            {
                                var stackCount = navigationPage.Navigation.NavigationStack.Count;
                                // Each pass looks at the current root and removes it unless it is
                                // the visible page, so a stack A, B, C loses A and B and keeps C.
                                for (var i = 0; i < stackCount; i++)
                                {
                                    var page = navigationPage.Navigation.NavigationStack.FirstOrDefault() as Page;
                                    if (page != null && page != navigationPage.CurrentPage)
                                    {
                                        navigationPage.Navigation.RemovePage(page);
                                    }
                                }
                            }

                            // Pops the single page still on top before the whole navigation is
                            // replaced.
                            if (navigationPage.Navigation?.ModalStack?.Count > 0)
                            {
                                await navigationPage.Navigation.PopModalAsync();
                            }
                            else if (navigationPage.Navigation?.NavigationStack?.Count > 0)
                            {
                                await navigationPage.Navigation.PopAsync();
                            }
                        }
                        
                        Current.MainPage = new NavigationPage(new LoginMethodSelectionPage(true))
                        {
                            BarBackgroundColor = Colors.SAM_CDC,
                            BarTextColor = Color.White
                        };
                    }
                }
                catch (Exception e)
                {
                    // Any failure is only logged; a throw before the MainPage assignment leaves
                    // the old page in place.
                    Logger.WriteLine(e.Message);
                }
            });
        }

        /// <summary>
        /// Wipes the signed-in user's stored data across the managers and the database; Logout does
        /// not call it.
        /// </summary>
        public static void ClearUserData()
        {
            GlobalSettings.Instance.Logout();
            AttachmentManager.Instance.RemoveTempAttachmentData();
            AttachmentManager.Instance.RemoveAttachments();
            FilePathManager.RemoveInspectionObjectImages();
            DBManager.Logout();
            // The wiped dashboard must be loaded from the server again on the next login.
            ModulePage.GotRemoteData = false;
            DeviceInfoManager.SaveDeviceInfo();
        }

        private static void ClearLoginProperties()
        {
            ApplicationPropertyManager.Instance.RemoveProperty("AP_Username");
            ApplicationPropertyManager.Instance.RemoveProperty("AP_Token");
            ApplicationPropertyManager.Instance.RemoveProperty("AP_LoggedIn");
            // The deadline goes with the credentials so a later CheckTimeout starts a new one
            // through ResetTimeout instead of comparing against the old one.
            ApplicationPropertyManager.Instance.RemoveProperty("AP_TimeoutDateTime");
        }

        #region App opening

        public void HandleStartFromNotification(string messageId)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Only acts while a flyout page with a navigation detail is shown; otherwise, for
                // an unknown message id, or after Cancel, the message stays unhandled.
                if (!(MainPage is FlyoutPage masterDetailPage) || !(masterDetailPage.Detail is NavigationPage navigationPage))
                {
                    return;
                }

                var pushMessage = PushMessageManager.Instance.GetMessageById(messageId);
                if (pushMessage == null)
                {
                    return;
                }

                if (!await ShowNotificationHandleDialog(pushMessage.Destination))
                {
                    return;
                }

                await NavigationManager.PopAllPagesFromStack(navigationPage);

                // A ModulePage on top after popping receives the destination: "dest_training"
                // pushes the training overview, and any other destination only marks the message
                // handled.
                if (masterDetailPage.Detail is NavigationPage detailNavigationPage && detailNavigationPage.CurrentPage is ModulePage modulePage)
                {
                    if (pushMessage.Destination == "dest_training")
                    {
                        var trainingPage = new UI.Views.Training.Overview.TrainingOverviewPageV2(null);
                        await modulePage.Navigation.PushAsync(trainingPage);
                    }

                    PushMessageManager.Instance.SetPushMessageHandled(pushMessage.ObjectId);
                }
            });
        }

        public void HandleStartFromUri(Uri uri, bool startWithDelay = false)
        {
            // Runs on a thread-pool task so the wait for the module page does not block the
            // caller.
            Task.Run(async () =>
            {
                if (startWithDelay && UserManager.IsLoggedIn())
                {
                    // Wait until the module page was loaded - max 30 seconds
                    ModulePage.PageLoadedTaskCompletionSource = new TaskCompletionSource<bool>();
                    var cancellationTokenSource = new CancellationTokenSource(30000);
                    var cancellationToken = cancellationTokenSource.Token;
                    // Copied to a local so the 30000 ms cancellation targets this wait even if
                    // ModulePage later stores another source.
                    var pageLoadedTaskCompletionSource = ModulePage.PageLoadedTaskCompletionSource;
                    cancellationToken.Register(() => pageLoadedTaskCompletionSource.TrySetCanceled());
                    await ModulePage.PageLoadedTaskCompletionSource.Task;
                }

                // Links are handled only once a flyout with a navigation detail is the main page;
                // a link arriving earlier is dropped.
                if (!(MainPage is FlyoutPage masterDetailPage) || !(masterDetailPage.Detail is NavigationPage navigationPage))
                {
                    return;
                }

                var dialogConfirmationTaskSource = new TaskCompletionSource<bool>();
                DependencyService.Get<IMessageHelper>().DisplayAlert("Info", ExternalAppStartManager.GetInfoDialogMessage(uri), "Ok",
                    Localize.GetString("Cancel"), (pos) =>
                    {
                        try
                        {
                            // SetResult throws if the source is already completed, so a repeated
                            // callback is ignored here.
                            dialogConfirmationTaskSource.SetResult(pos);
                        }
                        catch (Exception)
                        {

                        }
                    }, false, false);
                var confirmed = await dialogConfirmationTaskSource.Task;
                if (!confirmed)
                {
                    return;
                }

                // Reached only after the user confirms; the link manager gets both the detail
                // navigation page and the flyout.
                await ExternalAppStartManager.Instance.HandleLink(uri, navigationPage, masterDetailPage);
            });
        }

        private async Task<bool> ShowNotificationHandleDialog(string destination)
        {
            // Wraps the callback-based alert so callers can await the user's choice; the result is
            // the bool passed to the callback.
            var dialogConfirmationTaskSource = new TaskCompletionSource<bool>();
            DependencyService.Get<IMessageHelper>().DisplayAlert("Info", PushMessageManager.Instance.GetNotificationHandleDialogMessage(destination), "Ok",
                Localize.GetString("Cancel"), posSelection =>
                {
                    dialogConfirmationTaskSource.SetResult(posSelection);
                }, false, false);
            return await dialogConfirmationTaskSource.Task;
        }

        #endregion
    }
}
