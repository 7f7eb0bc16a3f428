/*
 * Main menu page for a flyout app; the constructor binds a menu view model and stores the page in
 * a static field so that the static Enable and UpdateQueueItemCount methods can reach it.
 * Selecting an item closes the flyout, then either asks to confirm logout or pushes a new instance
 * of the item's page onto the detail navigation stack. Enable needs a MainMenu to have been
 * constructed first, while UpdateQueueItemCount does nothing without one.
 */
using Xamarin.Forms;
using System.Linq;
using quaveTix.UI.ViewModel;
using quaveTix.Core;
using quaveTix.Manager.data;
using System;
using quaveTix.UI.Views.Login;
using LocalizationPortableLib;
using quaveTix.Models.Labels;

namespace quaveTix.UI.Views.Menu
{
    public partial class MainMenu : ContentPage
    {
        private static MainMenu _instance;
        private readonly MenuItemsViewModel viewModel;

        public MainMenu()
        {
            InitializeComponent();

            viewModel = new MenuItemsViewModel();
            BindingContext = viewModel;   //set the view model as the binding context

            Title = "TEST MUST HAVE";
            // Each construction replaces the stored instance, so the static methods act on the
            // most recently created menu.
            _instance = this;
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var mainPage = Application.Current.MainPage as FlyoutPage;
            if (mainPage != null)
            {
                mainPage.IsPresented = false;
                var selectedMenu = menuListView.SelectedItem as quaveTix.UI.ViewModel.Menu;
                if (selectedMenu != null)
                {

                    // The login entry never navigates; logout runs only when the user confirms the
                    // alert.
                    if (selectedMenu.Page == typeof(LoginPage))
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(
                            Localize.GetString("checklist_filter_warning"),
                            Localize.GetString("menu_logout_alert_text"),
                            LabelManager.Instance.GetLabel<RCommonLabels>("UserLogout"),
                            Localize.GetString("Cancel"),
                            (bool confirmed) =>
                            {
                                if (confirmed)
                                {
                                    SAM.Logout(true);
                                }
                            }
                            );
                    }
                    else if (selectedMenu.Page != typeof(ModulePage))
                    {
                        // The page type needs a public parameterless constructor; a type that is
                        // not a Page yields null here.
                        var newPage = Activator.CreateInstance(selectedMenu.Page) as Page;

                        await mainPage.Detail.Navigation.PushAsync(newPage);
                    }
                }
            }
            // Clearing the selection lets the same item be chosen again, and runs even when the
            // main page is not a flyout.
            menuListView.SelectedItem = null;
        }

        public static void Enable(bool enable = true)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _instance.menuListView.IsEnabled = enable;
                // While disabled, the list is dimmed to half opacity and the activity indicator is
                // shown.
                _instance.menuListView.Opacity = enable ? 1 : 0.5;
                _instance.activityIndicator.IsVisible = !enable;
            });
        }

        public static void UpdateQueueItemCount()
        {
            // The queue entry is found by its localized display name, so it must match the current
            // language's "menu_queue" text.
            var queueMenu = _instance?.viewModel?.MenuItems?.FirstOrDefault(i => i.Name == Localize.GetString("menu_queue"));
            if (queueMenu != null)
            {
                queueMenu.QueuedItemsCount = QueueManager.GetNotUploadedQueueItems().Count();
            }
        }
    }
}
