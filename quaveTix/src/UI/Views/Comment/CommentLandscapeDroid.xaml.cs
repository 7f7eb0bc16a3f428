/*
 * Landscape comment view that exposes its XAML overlay grid to its owner and forwards submit taps
 * to an upload function given at construction.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Comment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentLandscapeDroid : ContentView
    {
        public Grid GridOverlay { get; }
        readonly Func<Task> submitTappedCallback;

        public CommentLandscapeDroid(Func<Task> uploadFunc)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns the XAML-named field.
            GridOverlay = gridOverlay;
            this.submitTappedCallback = uploadFunc;
        }

        private void SubmitTapped(object sender, EventArgs e)
        {
            // A null callback makes taps do nothing.
            submitTappedCallback?.Invoke();
        }
    }
}
