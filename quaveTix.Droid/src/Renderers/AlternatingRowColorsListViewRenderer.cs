/*
 * Scrolls the native list back to its first row whenever the element raises its scroll-to-top
 * event. The handler is attached once, during the first element change that supplies a list view.
 */
using System;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using quaveTix.UI.Views.CustomViews;
using xView = Xamarin.Forms.View;
using AListView = quaveTix.UI.Views.CustomViews.AlternatingRowColorsListView;
using FormsListView = Xamarin.Forms.ListView;

namespace quaveTix.Droid.Renderers
{
    public class AlternatingRowColorsListViewRenderer : ListViewRenderer
    { 
        /// <summary>
        /// Keeps repeated element changes from attaching the handler twice. It is never reset, so
        /// an element assigned later is not subscribed.
        /// </summary>
        private bool initialized;

        public AlternatingRowColorsListViewRenderer(Context context) : base(context){}

        protected override void OnElementChanged(ElementChangedEventArgs<FormsListView> e)
        {
            base.OnElementChanged(e);

            var listView = (AlternatingRowColorsListView)Element;

            if (listView == null)
            {
                return;
            }

            if (!initialized)
            {
                listView.OnScrollToTop += OnScrollToTop;
                initialized = true;
            }
        }

        private void OnScrollToTop(object sender, EventArgs eventArgs)
        {
            try
            {
                // Position 0 with a zero offset puts the first item flush with the list's top
                // edge. Any exception from this call is ignored.
                Control.SetSelectionFromTop(0, 0);
            }
            catch (Exception)
            {
            }
        }
    }
}
