/*
 * A terminal-mode page that shows an embedded place-selection overlay, opens a details page for
 * the chosen place, and offers a logout toolbar button that may require a PIN. The view model is
 * built once in the constructor and supplies the title, workplace ids and dialog texts. On
 * appearing, the overlay is reused if a previous selection hid it and rebuilt otherwise. The
 * activity indicator is switched on when the page disappears and off once the overlay is shown
 * again.
 */
using System;
using quaveTix.Core;
using static quaveTix.Core.PlaceManager;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.TerminalMode;
using quaveTix.UI.Views.CustomViews.Lists;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.TerminalMode;

public partial class TerminalPlaceSelectionPage : ContentPage
{
    private TerminalPlaceSelectionViewModel viewModel;
    private PlaceSelectionOverlayContentView placeSelectionOverlayContentView;

    public TerminalPlaceSelectionPage()
    {
        InitializeComponent();
        SetupToolbar();
        viewModel = new TerminalPlaceSelectionViewModel();
        Title = viewModel.Title;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // Reuse happens only after OnPlaceSelected has hidden the overlay; a still-visible
            // overlay is replaced by a new one in gridOverlay.
            if (placeSelectionOverlayContentView != null && placeSelectionOverlayContentView.IsHidden())
            {
                placeSelectionOverlayContentView.Show(OnPlaceSelected);
                ShowActivityIndicator(false);
            }
            else
            {
                placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceModule.gbu, viewModel.WorkplaceIds, true, gridOverlay);
                placeSelectionOverlayContentView.ShowBorders(false);
                // Auto hide is disabled here; OnPlaceSelected calls Hide itself after navigation.
                placeSelectionOverlayContentView.EnableAutoHide(false);
                placeSelectionOverlayContentView.ShowToolbar(false);
                placeSelectionOverlayContentView.Show(OnPlaceSelected);
                ShowActivityIndicator(false);
            }
        }
        catch (Exception e)
        {
            // Exceptions are only logged, so if setup fails the activity indicator can stay
            // running.
            Logger.WriteLine(e.Message);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Starts the spinner while the page is away; OnAppearing stops it after the overlay is
        // shown.
        ShowActivityIndicator(true);
    }

    private void ShowActivityIndicator(bool show = true)
    {
        activityIndicator.IsRunning = show;
        activityIndicator.IsVisible = show;
    }

    private void SetupToolbar()
    {
        var logoutToolbarItem = new ToolbarItem
        {
            Priority = 1,
            IconImageSource = "glyphicons_387_log_out",
            Command = new Command(OnTerminalLogoutClicked)
        };

        ToolbarItems.Add(logoutToolbarItem);
    }
    
    private void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
    {
        var item = eventArgs.SelectedItem;
        // Selections that are not an RPlace are ignored.
        var place = item as RPlace;

        if (place != null)
        {
            // The push runs on the main thread, and Hide follows only after it completes, so
            // returning to this page takes the reuse branch in OnAppearing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new TerminalPlaceDetails(place.objectId));
                placeSelectionOverlayContentView.Hide();
            });
        }
    }

    private void OnTerminalLogoutClicked()
    {
        string terminalPIN = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_Pin");

        // A blank or whitespace-only PIN logs out at once without a prompt.
        if (!string.IsNullOrWhiteSpace(terminalPIN))
        {
            var inputPopup = new InputPopup(viewModel.LogoutDialogHeadline, string.Empty, viewModel.Ok, viewModel.Cancel);
            inputPopup.InputPopupClosed += (sender, eventArgs) =>
            {
                // Cancel does nothing; on Ok the typed text must match the stored PIN exactly,
                // otherwise a toast is shown and the session stays open.
                if (eventArgs.Button == viewModel.Ok)
                {
                    if (terminalPIN == eventArgs.Text)
                    {
                        SAM.Logout(true);
                    }
                    else
                    {
                        DependencyService.Get<IMessageHelper>().DisplayToast(viewModel.LogoutDialogWrongPIN, true);
                    }
                }
            };

            inputPopup.Show();
        }
        else
        {
            SAM.Logout(true);
        }
    }
}
