/*
 * Registered for every Forms WebView; on each touch event it stops parent views from intercepting
 * touches, so gestures inside the page stay with the WebView.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using quaveTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(SurveyWebViewRenderer))]

namespace quaveTix.Droid.Renderers
{
    public class SurveyWebViewRenderer : WebViewRenderer
    {
        public SurveyWebViewRenderer(Context context) : base(context)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            this.Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
