using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews.HybridWebView
{
    ///////////// CROSS-PLATFORM / SCREEN-SIZE AGNOSTIC VIEW /////////////
    public class HybridWebViewV2 : View
    {
        // Backup view, needed for dynamically adjusting the size of native iOS/Android WebView classes in the renderer
        public View NativeAndroidRelativeLayoutWrapper;
        
        // custom user agents used to identify on which native platform the WebView is running
        public const string UA_ANDROID = " android_native_webview";
        /// <summary>
        /// Unlike the Android value, this one carries no leading space.
        /// </summary>
        public const string UA_IOS = "ios_native_webview";
        
        // js event sent when sam object was updated (one question answered, next page fetched)
        public const string SAM_JS_EVENT_OBJECT_UPDATED = "object_updated";
        
        // js event sent when the 'nextPage' function is called although the current page does not contain any question
        public const string SAM_JS_EVENT_NO_ANSWER = "no_answer";

        // js event sent when the 'nextPage' function is called although the time is already up
        public const string SAM_JS_EVENT_NO_TIME_LEFT = "no_time_left";
        
        // js event sent when user selects cancel job
        public const string SAM_JS_EVENT_CANCELED = "canceled";
        
        /// <summary>
        /// Only the constant is shown here; it is kept separate from SAM_JS_EVENT_CANCELED, and the
        /// two strings differ.
        /// </summary>
        public const string SAM_JS_EVENT_CANCEL = "cancel";

        // js method to trigger showing the next of the current job
        public const string SAM_JS_METHOD_LOAD_NEXT_PAGE = "page.methods.client.loadNextPage()";
        
        // js method to trigger showing the previous page of the current job
        public const string SAM_JS_METHOD_LOAD_PREVIOUS_PAGE = "page.methods.client.loadPreviousPage()";

        // js method to cancel job execution
        public const string SAM_JS_METHOD_CANCEL_EXECUTION = "page.methods.client.cancelExecution()";
        
        /// <summary>
        /// Both autozoom scripts are complete JS calls with the argument already embedded, so they
        /// can be evaluated as they are.
        /// </summary>
        public const string SAM_JS_METHOD_SET_AUTOZOOM_TRUE = "page.methods.client.setAutozoom(true)";
        public const string SAM_JS_METHOD_SET_AUTOZOOM_FALSE = "page.methods.client.setAutozoom(false)";

        // js method to send the current sam object to native platform for further processing, e.g. proof of reference
        public const string SAM_JS_METHOD_GET_OBJECT = "page.methods.client.getObject(true)";

        //// all properties
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(HybridWebViewV2), null, BindingMode.OneWay);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        #region callbacks (these event callback actions are directly assigned to the Xamarin.Forms.View, they are not moved/copied anywhere else)
        /// <summary>
        /// Public fields rather than events, so each assignment replaces any earlier handler, and
        /// Cleanup resets them to null.
        /// </summary>
        public Action NextClicked;
        public Action BackClicked;
        public Action ReloadDueToManualSslTrusted;
        public Action UserCanceled;

        #endregion

        // reload the page, when user chooses to trust invalid ssl certificate in native android code
        public void ReloadDueToManualSslTrust()
        {
            ReloadDueToManualSslTrusted?.Invoke();
        }

        /// <summary>
        /// The handlers below are set only through RegisterCallbacks. Every bridge method
        /// null-checks them, so a JS event that arrives before registration or after Cleanup is
        /// dropped silently.
        /// </summary>
        private Action<string> handleJsonObjectUpdate;
        private Func<bool, Task> initialLoadingViewCallback;
        private Func<bool, Task> invalidServerCertificateTrustHandledByUser;
        private Func<Task> handleNoAnswerSelected;
        private Action handleNoTimeLeft;
        private Action handleReceivedCanceledEvent;
        private Func<bool, Task> userFinishedInstructionWithConfirmation;
        private Action<bool> handleVideoFullScreenState;
        public HybridWebViewV2() { }

        /// <summary>
        /// A second call replaces all eight handlers at once. Passing null for one of them turns
        /// that JS event into a no-op.
        /// </summary>
        public void RegisterCallbacks(Func<bool, Task> initialLoadingViewCallback,
                                      Action<string> handleJsonObjectUpdate, 
                                      Func<bool, Task> invalidServerCertTrustHandledByUser,
                                      Func<Task> handleNoAnswerSelected,
                                      Func<bool, Task> lastPageConfirmation,
                                      Action handleNoTimeLeft,
                                      Action handleReceivedCanceledEvent,
                                      Action<bool> handleVideoFullScreenState)
        {
            this.initialLoadingViewCallback = initialLoadingViewCallback;
            this.handleJsonObjectUpdate = handleJsonObjectUpdate;
            invalidServerCertificateTrustHandledByUser = invalidServerCertTrustHandledByUser;
            this.handleNoAnswerSelected = handleNoAnswerSelected;
            userFinishedInstructionWithConfirmation = lastPageConfirmation;
            this.handleNoTimeLeft = handleNoTimeLeft;
            this.handleReceivedCanceledEvent = handleReceivedCanceledEvent;
            this.handleVideoFullScreenState = handleVideoFullScreenState;
        }

        // before this view is no longer used, all callbacks must be nullified in order to prevent memory leaks
        public void Cleanup()
        {
            // handleReceivedCanceledEvent and handleVideoFullScreenState are not reset here, so
            // they stay reachable after Cleanup.
            initialLoadingViewCallback = null;
            handleJsonObjectUpdate = null;
            invalidServerCertificateTrustHandledByUser = null;
            handleNoAnswerSelected = null;
            userFinishedInstructionWithConfirmation = null;
            handleNoTimeLeft = null;
            NextClicked = null;
            BackClicked = null;
            ReloadDueToManualSslTrusted = null;
            UserCanceled = null;
        }

        // javascript bridge: this is a handler method for js invoked events, e.g. clicking the next/back/cancel button in web view
        public void InvalidServerCertificateReceivedCallback(bool trust)
        {
            // Task-returning handlers are invoked without being awaited, so any exception they
            // throw is not seen by the caller.
            invalidServerCertificateTrustHandledByUser?.Invoke(trust);
        }

        // javascript bridge: handle next click
        public void PerformNextClick()
        {
            NextClicked?.Invoke();
        }

        // javascript bridge: handle back click
        public void PerformBackClick()
        {
            BackClicked?.Invoke();
        }

        // javascript bridge: handle cancel click
        public void PerformCancelClick()
        {
            UserCanceled?.Invoke();
        }

        // javascript bridge: let native code display a initial/overlay loading view (or hide it)
        public void SetInitialLoadingView(bool enabled)
        {
            initialLoadingViewCallback?.Invoke(enabled);
        }

        // javascript bridge: handle sam object update (json of new sam object)
        public void ReceivedJsonObjectUpdate(string jsonObject)
        {
            handleJsonObjectUpdate?.Invoke(jsonObject);
        }

        // javascript bridge: handle touch to next button when there was no question answered on current page
        public void ReceivedNoAnswerSelectedEvent()
        {
            handleNoAnswerSelected?.Invoke();
        }

        /// <summary>
        /// The flag passes straight through to the lastPageConfirmation handler given to
        /// RegisterCallbacks.
        /// </summary>
        public void ReceivedLastDialogConfirmedEvent(bool confirmedWithYes)
        {
            userFinishedInstructionWithConfirmation?.Invoke(confirmedWithYes);
        }
        
        public void ReceivedCanceledJsEvent()
        {
            handleReceivedCanceledEvent?.Invoke();
        }
        
        public void ReceivedNoTimeLeft()
        {
            handleNoTimeLeft?.Invoke();
        }

        /// <summary>
        /// The JS bridge reports the full-screen state as a bool, and it goes unchanged to the
        /// registered handler.
        /// </summary>
        public void ReceivedVideoFullScreenState(bool isFullScreen)
        {
            handleVideoFullScreenState?.Invoke(isFullScreen);
        }
    }
}
