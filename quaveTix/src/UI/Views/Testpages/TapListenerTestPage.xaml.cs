/*
 * Exercises tap handling on a test page: after the XAML loads, the constructor attaches a
 * TapGestureRecognizer in C# to a content view and a frame, each logging its own message, and two
 * private handlers log separately when raised.
 */
using quaveTix.UI.Helper;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Testpages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TapListenerTestPage : ContentPage
    {
        public TapListenerTestPage()
        {
            // This must run first because it creates the named elements that the following lines
            // add recognizers to.
            InitializeComponent();

            var tapToCloseRecognizer = new TapGestureRecognizer();
            tapToCloseRecognizer.Tapped += (sender, args) => { Logger.WriteLine("CV tapped from c#"); };
            ContentViewTapInCode.GestureRecognizers.Add(tapToCloseRecognizer);

            var tapToCloseRecognizer1 = new TapGestureRecognizer();
            tapToCloseRecognizer1.Tapped += (sender, args) => { Logger.WriteLine("Frame tapped from c#"); };
            FrameTapInCode.GestureRecognizers.Add(tapToCloseRecognizer1);
        }


        private void ContentViewGestureRec(object sender, EventArgs e)
        {
            Logger.WriteLine("ContentViewGestureRec");
        }

        private void FrameTapped(object sender, EventArgs e)
        {
            Logger.WriteLine("FrameTapped");
        }
    }
}
