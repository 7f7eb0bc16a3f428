/*
 * A WebView subclass whose constructor is empty.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class SurveyWebView : WebView
    {
        public SurveyWebView()
        {


        }
    }
}
