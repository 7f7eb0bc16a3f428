/*
 * Shows a list of up to ten recently searched places for a configured place module, and passes the
 * chosen place string to a callback supplied by the caller. Callers set the module and the
 * callback before calling Show. Show and Hide run on the main thread, switch visibility and touch
 * input, and report the new state through VisibilityChanged.
 */
using quaveTix.Core;
using quaveTix.UI.ViewModel.Places;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MostSearchedPlacesView : ContentView
    {
        private readonly MostSearchedPlacesViewModel viewModel;
        /// <summary>
        /// Stays null until SetPlaceModule is called, and Show passes it unchanged to PlaceManager.
        /// </summary>
        private PlaceManager.PlaceModule placeModule;
        public Action<bool> VisibilityChanged;

        public MostSearchedPlacesView()
        {
            InitializeComponent();
            viewModel = new MostSearchedPlacesViewModel();
            BindingContext = viewModel;
        }
        public void Show()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                viewModel.IsBusy = true;
                this.InputTransparent = false;
                IsVisible = true;
                VisibilityChanged?.Invoke(true);
                // The lookup runs synchronously inside the main-thread dispatch, so IsBusy is
                // cleared in that same dispatch.
                viewModel.MostSearchedPlaces = PlaceManager.GetLastSearchedPlaces(placeModule, 10);
                viewModel.IsBusy = false;
            });
        }
        public void Hide()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // While hidden, the view lets touches pass through to the views beneath it.
                InputTransparent = true;
                IsVisible = false;
                viewModel.IsBusy = false;
                VisibilityChanged?.Invoke(false);
            });
        }

        public void SetSelectedCallback(Action<string> onSelected)
        {
            viewModel.OnPlaceSelected = onSelected;
        }
        public void SetPlaceModule(PlaceManager.PlaceModule pModule)
        {
            placeModule = pModule;
        }
    }
}
