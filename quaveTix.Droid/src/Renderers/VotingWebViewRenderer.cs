/*
 * Hosts a Forms VotingWebView in a native Android WebView, created once with JavaScript on and
 * caching off. Each new element with a non-blank URL runs StartLoading, registers a JavaScript
 * object named xamarinListener and loads the URL. The web view client forwards page start and
 * finish to the element's StartLoading and FinishedLoading and decides SSL errors per host. The
 * page ends a vote by calling postMessage with "voteEnd", which reaches the element's VoteEnded.
 */
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Webkit;
using Java.Interop;
using quaveTix.Manager.data.urlscheme;
using quaveTix.Manager.data.voting;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews.HybridWebView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace quaveTix.Droid.Renderers
{
    public class VotingWebViewRenderer : ViewRenderer<VotingWebView, WebView>
    {
        /// <summary>
        /// This is the name the page uses to reach the bridge object, as in
        /// xamarinListener.postMessage("voteEnd", ...).
        /// </summary>
        private const string JS_INTERFACE_IDENTIFIER = "xamarinListener";

        private readonly Context context;
        private WebView nativeWebView;

        public VotingWebViewRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        /// <summary>
        /// The element is asked to clean up before base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Element?.Cleanup();
            }

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<VotingWebView> e)
        {
            base.OnElementChanged(e);

            // The native WebView is built only the first time, and later element changes reuse it.
            if (Control == null)
            {
                CustomWebViewClient client = new CustomWebViewClient(this);

                nativeWebView = new WebView(context)
                {
                    LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent)
                };


                nativeWebView.SetWebViewClient(client);
                nativeWebView.Settings.JavaScriptEnabled = true;
                // this makes the height of the webpage to fit into the whole page without having to scroll back and forth
                nativeWebView.Settings.CacheMode = CacheModes.NoCache;
                nativeWebView.Settings.SetAppCacheEnabled(false);
                nativeWebView.Settings.UseWideViewPort = true;
                
                SetNativeControl(nativeWebView);
            }
            // An element with a blank URL gets the native view but loads nothing.
            if (e.NewElement != null && !string.IsNullOrWhiteSpace(e.NewElement.Url))
            {
                e.NewElement.StartLoading();
                // The interface is registered before LoadUrl because Android exposes a newly added
                // JavaScript object only to pages loaded after the call.
                Control?.AddJavascriptInterface(new JsScriptMessageHandler(this), JS_INTERFACE_IDENTIFIER);
                Control?.LoadUrl(e.NewElement.Url);
           
            }
        }

        private class CustomWebViewClient : WebViewClient
        {
            /// <summary>
            /// The weak reference stops the client, which the Java WebView holds, from keeping the
            /// renderer alive. Once the renderer is collected, page events are ignored.
            /// </summary>
            private readonly WeakReference<VotingWebViewRenderer> hybridWebView;

            public CustomWebViewClient(VotingWebViewRenderer hybridWebView)
            {
                this.hybridWebView = new WeakReference<VotingWebViewRenderer>(hybridWebView);
            }

           

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                if (hybridWebView.TryGetTarget(out var target))
                {
                    target.Element?.FinishedLoading?.Invoke();
                }
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                if (hybridWebView.TryGetTarget(out var target))
                {
                    target.Element?.StartLoading?.Invoke();
                }
            }

            /// <summary>
            /// This method only logs the error and does not notify the element.
            /// </summary>
            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);
                Logger.WriteLine("--> error.Description " + error.Description + " error.Code" + error.ErrorCode);
            }

            public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
            {
                Logger.WriteLine("=====> PrimaryError " + error.PrimaryError + " | Received SSL Error " + error);

                if (hybridWebView.TryGetTarget(out var target))
                {
                    string host = VotingManager.Instance.GetHostFromUrl(error.Url);
                    // A host the device marks as trusted lets the page continue. Any other host
                    // ends the vote with true and the reason "ssl untrusted", and FinishedLoading
                    // runs in both cases.
                    if (Core.DeviceInfoManager.GetCustomSSLTrustStatus(host))
                    {
                        handler.Proceed();
                    } else
                    {
                        target.Element?.VoteEnded(true, "ssl untrusted");
                    }
                    
                    target.Element?.FinishedLoading?.Invoke();
                } 
            }
        }

        private class JsScriptMessageHandler : Java.Lang.Object
        {
            private readonly WeakReference<VotingWebViewRenderer> votingWebViewRenderer;

            public JsScriptMessageHandler(VotingWebViewRenderer renderer)
            {
                votingWebViewRenderer = new WeakReference<VotingWebViewRenderer>(renderer);
            }

            /// <summary>
            /// Exported as postMessage so page script can call it. Android runs such bridge calls
            /// on a background thread, not the UI thread.
            /// </summary>
            [Export("postMessage")]
            [JavascriptInterface]
            public void ReceivedPostMessageData(string message, string x)
            {
                if (!votingWebViewRenderer.TryGetTarget(out var renderer))
                {
                    return;
                }

                // Only the exact message voteEnd ends the vote, passing false and an empty string,
                // and all other messages are ignored.
                if (message != null && message == "voteEnd")
                {
                    renderer.Element?.VoteEnded?.Invoke(false, string.Empty);
                }                
            }
        }
    }
}
