/*
 * Shows a label's text as HTML by converting it to a styled span and giving that to the native
 * text view. This happens when the element attaches and whenever its Text property changes. Null
 * text leaves the native text as it is, and conversion errors are logged instead of thrown.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using quaveTix.UI.Helper;
using Xamarin.Forms.Platform.Android;
using static Android.Text.Html;

namespace quaveTix.Droid.Renderers
{
    public class HtmlLabelRenderer : LabelRenderer
    {
        public HtmlLabelRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName)
            {
                UpdateText();
            }
        }

        private void UpdateText(){
            try{
                if(Control != null){
                    if(Element?.Text != null){
                        // The options overload exists from API 24, and legacy mode keeps the older
                        // parsing there; older devices use the one-argument form.
                        var htmlText = (int)Build.VERSION.SdkInt >= 24 ? FromHtml(Element.Text, FromHtmlOptions.ModeLegacy) : FromHtml(Element.Text);
                        Control.SetText(htmlText, TextView.BufferType.Spannable);
                    }
                }
            }
            catch(System.Exception e){
                Logger.WriteLine(e.Message);
            }
        }
    }
}
