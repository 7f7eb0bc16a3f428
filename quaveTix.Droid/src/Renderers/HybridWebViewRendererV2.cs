/*
 * Hosts a web page in an Android WebView for a HybridWebViewV2 element and passes calls both ways
 * between the page's script and the element. OnElementChanged creates the WebView once and
 * attaches two clients. The view client keeps links on the stored user's host inside the view and
 * intercepts all other navigation. The chrome client moves fullscreen video into a layout that the
 * element supplies. The element's next, back and cancel actions are wired to page script calls,
 * and messages the page posts through a named JavaScript interface become element callbacks. The
 * nested handlers hold the renderer only weakly, and the cancel flag is shared between the cancel
 * action and the "canceled" message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Java.Net;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using LocalizationPortableLib;
using Plugin.CurrentActivity;
using quaveTix.Core;
using quaveTix.Droid.DependencyService;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews.HybridWebView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace quaveTix.Droid.Renderers
{
    public class HybridWebViewRendererV2 : ViewRenderer<HybridWebViewV2, WebView>, ViewTreeObserver.IOnWindowFocusChangeListener
    {
        /// <summary>
        /// Static, so one value is shared by every renderer instance; it is set to true when the
        /// page is reloaded after the user manually trusts a certificate.
        /// </summary>
        private static bool _userManuallyHandledSslCert;

        /// <summary>
        /// Name under which the message handler is exposed to page script, so the page calls
        /// postMessage on this object. The same name detaches the handler on dispose and when the
        /// element is swapped.
        /// </summary>
        private const string JS_INTERFACE_IDENTIFIER = "xamarinListener";

        private CustomWebChromeClient customWebChromeClient;
        private CustomWebViewClient customWebViewClient;
        readonly Context context;
        private WebView nativeWebView;
        /// <summary>
        /// Set by the top cancel action so that the next "canceled" message from the page counts as
        /// a user cancel rather than a confirmed last dialog; it is cleared when that message
        /// arrives.
        /// </summary>
        private bool topCancelButtonClicked = false;

        /// <summary>
        /// When disposing from managed code, the script bridge is detached and the element cleaned
        /// up before the base renderer releases the native view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                nativeWebView?.RemoveJavascriptInterface(JS_INTERFACE_IDENTIFIER);
                Element?.Cleanup();
            }

            base.Dispose(disposing);
        }

        public HybridWebViewRendererV2(Context context) : base(context)
        {
            this.context = context;
        }

        /// <summary>
        /// Passes the user's trust decision about an invalid server certificate on to the element.
        /// </summary>
        public void OnReceivedSslErrors(bool trust)
        {
            Element?.InvalidServerCertificateReceivedCallback(trust);
        }

        /// <summary>
        /// Reloads the element's URI after the user has manually trusted a certificate; it does
        /// nothing if either the element or the native view is gone.
        /// </summary>
        private void DoReloadDueToManuallyTrustSSL()
        {
            if (Element != null && Control != null)
            {
                _userManuallyHandledSslCert = true;
                Control.LoadUrl(Element.Uri);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebViewV2> e)
        {
            base.OnElementChanged(e);

            // The native WebView is built only on first attachment; later element swaps reuse it.
            if (Control == null && e.NewElement != null)
            {
                nativeWebView = new WebView(context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                };

                // The view client is attached only when a stored user exists, because its host
                // decides which links stay in the WebView. With no user, none of the link, error
                // or page-finished handling below applies.
                var realm = DBManager.GetInstance();
                var user = realm.All<RUser>().FirstOrDefault();
                if (user != null)
                {
                    // Only the host part of the user's URL is kept. A link whose host exactly
                    // equals it loads inside the view.
                    var userUrl = new URL(user.Url);
                    customWebViewClient = new CustomWebViewClient(this, userUrl.Host);
                    nativeWebView.SetWebViewClient(customWebViewClient);
                }

                // The element must supply a NativeViewWrapper around an Android RelativeLayout,
                // otherwise these casts throw. That layout receives the fullscreen video view.
                var wrapper = (NativeViewWrapper)e.NewElement.NativeAndroidRelativeLayoutWrapper;
                var videoContainer = (Android.Widget.RelativeLayout)wrapper.NativeView;

                customWebChromeClient = new CustomWebChromeClient(videoContainer)
                {
                    ToggledFullscreenCallback = toggledFullscreen =>
                    {
                        Element?.ReceivedVideoFullScreenState(toggledFullscreen);
                    }
                };
                nativeWebView.SetWebChromeClient(customWebChromeClient);

                // Appends a marker to the existing user agent, which the loaded page can read.
                // Caching is off, so each load fetches fresh content, and media may autoplay
                // without a user gesture.
                nativeWebView.Settings.UserAgentString += " android_native_webview";
                nativeWebView.Settings.JavaScriptEnabled = true;
                nativeWebView.Settings.CacheMode = CacheModes.NoCache;
                nativeWebView.Settings.SetAppCacheEnabled(false);
                nativeWebView.Settings.UseWideViewPort = true;
                nativeWebView.Settings.MediaPlaybackRequiresUserGesture = false;

                // From here on Control is this WebView, and the null checks below rely on that.
                SetNativeControl(nativeWebView);
            }

            // On an element swap the bridge is removed before the old element is cleaned up, then
            // added again for the new element below. The WebView already exists here because it
            // was created when the old element was first attached.
            if (e.OldElement != null)
            {
                nativeWebView.RemoveJavascriptInterface(JS_INTERFACE_IDENTIFIER);
                e.OldElement?.Cleanup();
            }

            if (e.NewElement != null)
            {
                // Points the element's actions at this renderer, replacing any delegates that were
                // set earlier.
                e.NewElement.ReloadDueToManualSslTrusted = DoReloadDueToManuallyTrustSSL;
                e.NewElement.NextClicked = ExecuteJsNext;
                e.NewElement.BackClicked = ExecuteJsBack;
                e.NewElement.UserCanceled = ExecuteJsUserCanceled;

                if (Control != null)
                {
                    // The bridge is added before LoadUrl so that it is present on the page being
                    // loaded.
                    Control.AddJavascriptInterface(new JsScriptMessageHandler(this), JS_INTERFACE_IDENTIFIER);
                    Control.LoadUrl(e.NewElement.Uri);
                }
            }
        }

        /// <summary>
        /// Asks the page script to show its next page; the result is ignored. Control must be set
        /// whenever the element calls this.
        /// </summary>
        private void ExecuteJsNext()
        {
            Control.EvaluateJavascript("page.methods.client.loadNextPage()", null);
        }

        private void ExecuteJsBack()
        {
            Control.EvaluateJavascript("page.methods.client.loadPreviousPage()", null);
        }

        /// <summary>
        /// Marks the cancel as coming from the top button before asking the page to cancel. The
        /// "canceled" message the page posts back is then routed to ReceivedCanceledJsEvent.
        /// </summary>
        private void ExecuteJsUserCanceled()
        {
            topCancelButtonClicked = true;
            Control.EvaluateJavascript("page.methods.client.cancelExecution()", null);
        }

        /// <summary>
        /// Object exposed to page script. It holds the renderer weakly, so the page's reference to
        /// it does not keep the renderer alive.
        /// </summary>
        private class JsScriptMessageHandler : Java.Lang.Object
        {
            readonly WeakReference<HybridWebViewRendererV2> hybridWebViewRendererV2;

            public JsScriptMessageHandler(HybridWebViewRendererV2 renderer)
            {
                this.hybridWebViewRendererV2 = new WeakReference<HybridWebViewRendererV2>(renderer);
            }

            /// <summary>
            /// Receives the cleaned result of getObject and passes the JSON to the element, but
            /// only if the renderer still exists.
            /// </summary>
            private void ReceivedObjectUpdate(string json)
            {
                if (this.hybridWebViewRendererV2.TryGetTarget(out var target))
                {
                    target.Element?.ReceivedJsonObjectUpdate(json);
                }
            }

            /// <summary>
            /// Called by page script as postMessage; only the first argument is read. Script
            /// interface calls arrive off the UI thread, which is why the WebView call for
            /// "object_updated" is posted to the main thread.
            /// </summary>
            [JavascriptInterface]
            [Export("postMessage")]
            public void ReceivedPostMessageData(string message, string x)
            {
                if (hybridWebViewRendererV2 != null && this.hybridWebViewRendererV2.TryGetTarget(out var target))
                {
                    // A message that matches none of the cases has no effect.
                    switch (message)
                    {
                        case "object_updated":
                        {
                            // On "object_updated" the renderer fetches the full object back by
                            // evaluating getObject(true) and passes the result through
                            // JavaScriptResult to the element.
                            var js = $"page.methods.client.getObject(true)";

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The renderer may have been disposed between the message and this
                                // posted action; in that case the failure is only logged.
                                try
                                {
                                    target.Control?.EvaluateJavascript(js, new JavaScriptResult(ReceivedObjectUpdate, "page.methods.client.getObject(true)"));
                                }
                                catch (ObjectDisposedException e)
                                {
                                    Logger.WriteLine(e.Message);
                                }
                            });
                            break;
                        }

                        case "no_answer":
                            if (target.Element == null)
                            {
                                return;
                            }

                            target.Element.ReceivedNoAnswerSelectedEvent();
                            break;

                        case "no_time_left":
                            if (target.Element == null)
                            {
                                return;
                            }

                            target.Element.ReceivedNoTimeLeft();
                            break;

                        case "canceled":

                            if (target.Element == null)
                            {
                                return;
                            }

                            // A "canceled" message that follows the top cancel button is a user
                            // cancel and resets the flag. Any other "canceled" message means the
                            // page's last dialog was confirmed.
                            if (target.topCancelButtonClicked)
                            {
                                target.topCancelButtonClicked = false;
                                target.Element.ReceivedCanceledJsEvent();
                            }
                            else
                            {
                                target.Element.ReceivedLastDialogConfirmedEvent();
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Receives the result of EvaluateJavascript. The type string chooses how it is
            /// handled, and only the getObject call is handled.
            /// </summary>
            private class JavaScriptResult : Java.Lang.Object, IValueCallback
            {
                private readonly Action<string> receivedObjectUpdateCallback;

                private readonly string type;

                public JavaScriptResult(Action<string> callback, string type)
                {
                    receivedObjectUpdateCallback = callback;
                    this.type = type;
                }

                public void OnReceiveValue(Java.Lang.Object value)
                {
                    // EvaluateJavascript returns a string result as a JSON-encoded string literal,
                    // so the value is regex-unescaped and one leading and one trailing quote are
                    // removed. For example, "{\"a\":1}" with its outer quotes becomes {"a":1}.
                    if (type.Equals("page.methods.client.getObject(true)"))
                    {
                        var unescaped = System.Text.RegularExpressions.Regex.Unescape(value.ToString());
                        if (unescaped.StartsWith('"'))
                        {
                            unescaped = unescaped.Remove(0, 1);
                        }

                        if (unescaped.EndsWith('"'))
                        {
                            unescaped = unescaped.Remove(unescaped.Length - 1, 1);
                        }

                        receivedObjectUpdateCallback?.Invoke(unescaped);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the page's fullscreen custom view into the element's layout and back again. It
        /// sets or clears the activity's fullscreen window flag and reports each change through
        /// ToggledFullscreenCallback.
        /// </summary>
        private class CustomWebChromeClient : WebChromeClient, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnErrorListener
        {
            private ICustomViewCallback customViewCallback;
            private readonly ViewGroup activityVideoView;
            private FrameLayout videoViewContainer;
            private bool isVideoFullScreen;
            /// <summary>
            /// -1 is MATCH_PARENT, so the container fills the layout in width and height.
            /// </summary>
            private readonly FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(-1, -1);

            public CustomWebChromeClient(ViewGroup videoContainer)
            {
                this.activityVideoView = videoContainer;
            }

            public Action<bool> ToggledFullscreenCallback { get; set; }

            /// <summary>
            /// Only custom views that are FrameLayouts are shown. The callback is kept so that
            /// OnHideCustomView can tell the WebView the view was dismissed.
            /// </summary>
            public override void OnShowCustomView(View view, ICustomViewCallback callback)
            {
                base.OnShowCustomView(view, callback);

                this.customViewCallback = callback;

                if (view is FrameLayout frameLayout)
                {
                    if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity)
                    {
                        mainActivity.Window?.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                    }

                    this.videoViewContainer = frameLayout;
                    this.videoViewContainer.SetBackgroundColor(Color.Black);
                    activityVideoView.AddView(videoViewContainer, this.layoutParams);
                    activityVideoView.Visibility = ViewStates.Visible;
                    this.isVideoFullScreen = true;

                    this.ToggledFullscreenCallback?.Invoke(true);

                    // When the focused child is a VideoView, the end of playback hides the
                    // fullscreen view through OnCompletion, and errors go to OnError.
                    View focusedChild = ((ViewGroup)frameLayout).FocusedChild;

                    if (focusedChild is VideoView videoView)
                    {
                        videoView.SetOnCompletionListener(this);
                        videoView.SetOnErrorListener(this);
                    }
                }
            }

            public override void OnHideCustomView()
            {
                // This guard makes a second call do nothing, for example the WebView's own hide
                // request arriving after OnCompletion.
                if (this.isVideoFullScreen)
                {
                    if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity)
                    {
                        mainActivity.Window?.ClearFlags(WindowManagerFlags.Fullscreen);
                    }

                    base.OnHideCustomView();

                    if (this.activityVideoView != null)
                    {
                        this.activityVideoView.RemoveView(this.videoViewContainer);
                        this.activityVideoView.Visibility = ViewStates.Gone;
                    }

                    this.videoViewContainer = null;

                    // The WebView is notified after the container has been removed, then the state
                    // is cleared so the next show starts fresh.
                    this.customViewCallback?.OnCustomViewHidden();

                    this.customViewCallback = null;
                    this.isVideoFullScreen = false;

                    this.ToggledFullscreenCallback?.Invoke(false);
                }
            }

            public void OnCompletion(MediaPlayer mp)
            {
                this.OnHideCustomView();
            }

            /// <summary>
            /// Only logs the error; returning false reports it as not handled.
            /// </summary>
            public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
            {
                Logger.WriteLine("------- ERROR -------" + what.ToString());
                return false;
            }

            /// <summary>
            /// Falls back to a bundled banner image as the video poster when the base class
            /// supplies none.
            /// </summary>
            public override Bitmap DefaultVideoPoster
            {
                get
                {
                    if (base.DefaultVideoPoster == null)
                    {
                        return BitmapFactory.DecodeResource(MainActivity.Instance.Resources, Resource.Drawable.bgBannerLandscape);
                    }

                    return base.DefaultVideoPoster;
                }
            }
        }

        /// <summary>
        /// Keeps links on the user's host inside the WebView and intercepts every other navigation.
        /// It also hides the element's initial loading view when a page finishes or fails.
        /// </summary>
        private class CustomWebViewClient : Android.Webkit.WebViewClient
        {
            private readonly WeakReference<HybridWebViewRendererV2> hybridWebView;

            private readonly string samHost;

            /// <summary>
            /// Runs for every finished page, not only the first, and each time sets the element's
            /// loading view to hidden.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                if (this.hybridWebView.TryGetTarget(out var target))
                {
                    target.Element?.SetInitialLoadingView(false);
                }
            }

            public CustomWebViewClient(HybridWebViewRendererV2 hybridWebView, string host)
            {
                this.hybridWebView = new WeakReference<HybridWebViewRendererV2>(hybridWebView);
                this.samHost = host;
            }

            /// <summary>
            /// This override also runs for failing sub-resources, so any failed request hides the
            /// loading view before the error is logged.
            /// </summary>
            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);

                if (this.hybridWebView.TryGetTarget(out var target))
                {
                    target.Element?.SetInitialLoadingView(false);
                }
                
                Logger.WriteLine($"--> error.Description {error.Description} error.Code{error.ErrorCode.ToString()}");
            }

            /// <summary>
            /// Every certificate error cancels the load; the error is only logged.
            /// </summary>
            public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                Logger.WriteLine($"=====> PrimaryError {error.PrimaryError.ToString()} | Received SSL Error {error.ToString()}");

                handler.Cancel();
            }

            /// <summary>
            /// Decodes the certificate saved in the SslCertificate bundle as X.509 and stores it
            /// under the alias "ca" in a fresh keystore of the default type. It then initializes a
            /// TLS context with trust managers built from that keystore. If the byte array or the
            /// certificate is missing, the method returns early, and any failure is only logged.
            /// </summary>
            private void SetupTrustManager(Android.Net.Http.SslCertificate certificate, string url)
            {
                Bundle bundle = Android.Net.Http.SslCertificate.SaveState(certificate);
                byte[] bytes = bundle?.GetByteArray("x509-certificate");
                if (bytes != null)
                {
                    try
                    {
                        CertificateFactory certFactory = CertificateFactory.GetInstance("X.509");
                        Certificate cert = certFactory?.GenerateCertificate(new MemoryStream(bytes));
                        if (cert == null) return;
                        string keyStoreType = KeyStore.DefaultType;
                        KeyStore keyStore = KeyStore.GetInstance(keyStoreType);
                        keyStore?.Load(null, null);
                        keyStore?.SetCertificateEntry("ca", cert);
                        string tmfAlgorithm = TrustManagerFactory.DefaultAlgorithm;
                        TrustManagerFactory tmf = TrustManagerFactory.GetInstance(tmfAlgorithm);
                        if (tmf != null)
                        {
                            tmf.Init(keyStore);
                            SSLContext sslContext = SSLContext.GetInstance("TLS");
                            sslContext?.Init(null, tmf.GetTrustManagers(), null);
                            Logger.WriteLine("## Done handling certificates ### " + url);
                        }
                    }
                    catch (Java.Security.Cert.CertificateException e)
                    {
                        Logger.WriteLine("Error while generating X509 cert from sslCertificate " + e);
                    }
                    catch (KeyStoreException kse)
                    {
                        System.Console.WriteLine(kse);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e);
                    }
                }
            }

            /// <summary>
            /// Returning false lets the WebView load the request; returning true blocks it.
            /// Requests with a null URL, or with a host equal to the user's host, load in place.
            /// youtube.com links go to an external app, other links with a host ask the user first,
            /// and anything else is blocked.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                if (request?.Url == null)
                {
                    return false;
                }

                // The match is exact and case-sensitive, so a subdomain of the user's host does
                // not count as the same host.
                if (request.Url.Host != null && request.Url.Host.Equals(this.samHost))
                {
                    return false;
                }

                // Youtube links handler
                if (request.Url.Host != null && request.Url.Host.Contains("youtube.com"))
                {
                    // Any host containing youtube.com matches, subdomains included. If the main
                    // activity is not current, the link loads inside the WebView instead.
                    if (!(CrossCurrentActivity.Current.Activity is MainActivity mainActivity))
                    {
                        return false;
                    }

                    var intent = new Intent(Intent.ActionView, request.Url);
                    // Checks that some app can handle the view intent before starting it. If none
                    // can, a localized alert says no app was found, and the link is still blocked.
                    var queryIntentActivities = mainActivity.PackageManager?.QueryIntentActivities(intent, 0);
                    if (queryIntentActivities != null && queryIntentActivities.Any())
                    {
                        mainActivity.StartActivity(intent);
                    }
                    else
                    {
                        // No App installed error
                        var msgHelper = new MessageHelperImpl();
                        msgHelper.DisplayAlert(
                            Localize.GetString("topic_exe_v2_youtube_link_no_app_found_title"),
                            Localize.GetString("topic_exe_v2_youtube_link_no_app_found_msg"), "Ok",
                            null, delegate(bool pos)
                            {
                            
                            }, false, false);
                    }

                    return true;
                }

                // Other hosts open externally only after the user confirms in a localized dialog;
                // the WebView navigation is blocked either way.
                if (request.Url?.Host != null)
                {
                    var url = request.Url;
                    
                    // If the main activity is not current, no dialog is shown and the link is
                    // simply blocked.
                    if (CrossCurrentActivity.Current.Activity is MainActivity activity)
                    {
                        var msgHelper = new MessageHelperImpl();
                        msgHelper.DisplayAlert(
                            Localize.GetString("topic_exe_v2_open_link_msg"),
                            null, Localize.GetString("topic_exe_v2_open_link_yes"),
                            Localize.GetString("Cancel"), delegate(bool open)
                            {
                                if (open)
                                {
                                    var intent = new Intent(Intent.ActionView, url);
                                    activity.StartActivity(intent);
                                }
                            }, false, false);

                        return true;
                    }
                }

                // Else stay in app as before
                return true;
            }
        }
    }
}
