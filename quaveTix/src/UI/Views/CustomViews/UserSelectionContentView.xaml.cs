/*
 * An overlay for picking a user or role from a searchable list. It adds itself to a parent layout
 * when constructed and stays hidden until Show is called. Show lets the overlay and its parent
 * take input, stores the callbacks and has the view model configure filters and types and load the
 * list. Hide clears the search text and list and makes both views input-transparent again.
 * Selecting, deselecting or cancelling hides the overlay and calls the stored callback, passing
 * the sender set through SetSender in place of the event's own sender.
 */
using System;
using quaveTix.Core;
using quaveTix.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public partial class UserSelectionContentView : ContentView, ICustomSearchBar
    {
        private UserSelectionViewModel viewModel;

        /// <summary>
        /// Gets this view as a child in the constructor, and its InputTransparent is switched
        /// together with this view's.
        /// </summary>
        private Layout<View> parent;
        /// <summary>
        /// Set on each Show and not cleared by Hide, so they stay until the next Show replaces
        /// them.
        /// </summary>
        private EventHandler<SelectedItemChangedEventArgs> onItemSelected;
        private EventHandler onCancel;

        private DataTemplate userTemplate;
        private DataTemplate roleTemplate;

        public UserSelectionContentView(Layout<View> parent)
        {
            InitializeComponent();

            viewModel = new UserSelectionViewModel(gridSelectionList);
            BindingContext = viewModel;

            this.parent = parent;
            this.parent.Children.Add(this);

            SetupTapGestureRecognizers();

            lvUsers.ItemSelected += OnItemSelected;

            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.Show();

            userTemplate = new DataTemplate(typeof(UI.Views.CustomViews.UserSelection.Templates.UserSelectionUserTemplate));
            roleTemplate = new DataTemplate(typeof(UI.Views.CustomViews.UserSelection.Templates.UserSelectionRoleTemplate));

            lvUsers.ItemTemplate = userTemplate;

            // Leaves the view hidden with IsBusy true, so taps are ignored until Show has
            // finished.
            Hide();
        }

        private void SetupTapGestureRecognizers()
        {
            var cancelRecognizer = new TapGestureRecognizer();
            cancelRecognizer.Tapped += Cancel;
            ContentViewCancel.GestureRecognizers.Add(cancelRecognizer);
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Resetting the selection lets the same row be picked again; the null selection this
            // raises is skipped by the check below.
            lvUsers.SelectedItem = null;

            if (viewModel.IsBusy == false && eventArgs.SelectedItem != null)
            {
                // The item is cast with as, so an item that is not RUsers is passed on as null.
                viewModel.RegisterMostSearchedUser(eventArgs.SelectedItem as quaveTix.Models.RUsers);

                Hide();

                // Hide runs first, so the callback sees the overlay already closed.
                onItemSelected?.Invoke(viewModel.Sender ?? sender, eventArgs);
            }
        }

        public enum SelectionFilter
        {
            None,
            Restricted,
            AccidentAdditionalUser,
            AccidentQuickEntry,
            AccidentWitness,
            AccidentFirstAider,
            Measure,
            MeasureRiskAssessment
        }

        public void Show(EventHandler<SelectedItemChangedEventArgs> onItemSelected, SelectionFilter selectionFilter = SelectionFilter.None, UserManager.UserType userType = UserManager.UserType.Internal,
            bool isDeselectionButtonVisible = false, EventHandler onCancel = null)
        {
            // Show returns at once; the callbacks and list are set up later on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsVisible = true;
                InputTransparent = false;
                parent.InputTransparent = false;

                // IsBusy is still true from Hide during this delay, so taps on the list are
                // ignored.
                await System.Threading.Tasks.Task.Delay(100);

                this.onItemSelected = onItemSelected;
                viewModel.IsDeselectionButtonVisible = isDeselectionButtonVisible;
                this.onCancel = onCancel;

                // Filter settings are applied before the user types and the load, and IsBusy is
                // cleared only after loading.
                viewModel.SetupUserConfigurationSettings(selectionFilter);

                viewModel.SetupUserTypes(userType);
                viewModel.LoadUsers();

                viewModel.IsBusy = false;
            });
        }

        public void Hide()
        {
            customSearchBar.ClearEntryText();
            customSearchBar.Unfocus();

            viewModel.ListItems = null;
            viewModel.IsInfoTextVisible = false;
            viewModel.IsMostSearchedUsersVisible = false;
            viewModel.IsDeselectionButtonVisible = false;
            viewModel.IsTypeSelectionEnabled = false;
            viewModel.IsBusy = true;

            IsVisible = false;
            InputTransparent = true;
            // The parent is made input-transparent too, so the hidden overlay takes no touches.
            parent.InputTransparent = true;
        }

        public void SetSender(object sender)
        {
            viewModel.Sender = sender;
        }

        public async System.Threading.Tasks.Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            await viewModel.SearchForUsers(typedText);

            // The result is always true.
            return await System.Threading.Tasks.Task.FromResult(true);
        }

        public System.Threading.Tasks.Task<bool> OnKeyboardInput(string typedText)
        {
            // Typing alone does nothing; a search runs only when Enter is pressed.
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }

        private void OnDeselect(object sender, EventArgs eventArgs)
        {
            // A deselection is reported as a null item with index -1, before Hide runs, so
            // callbacks must handle a null SelectedItem.
            onItemSelected?.Invoke(viewModel.Sender ?? sender, new SelectedItemChangedEventArgs(null, -1));

            Hide();
        }

        private void Cancel(object sender, EventArgs eventArgs)
        {
            Hide();
            onCancel?.Invoke(viewModel.Sender ?? sender, eventArgs);
        }

        private void OnSelectType(object sender, EventArgs eventArgs)
        {
            // The chosen label, including the Cancel label, is passed to OnTypeSelected.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelType, viewModel.Cancel, string.Empty, viewModel.TypeLabels.ToArray(), OnTypeSelected);
        }

        private void OnTypeSelected(string type)
        {
            // A label that matches neither known type keeps the current template but still sets
            // TypeLabel and reloads.
            if (type != viewModel.Cancel)
            {
                if (type == viewModel.LabelInternalEmployees)
                {
                    lvUsers.ItemTemplate = userTemplate;
                }
                else if (type == viewModel.LabelRoles)
                {
                    lvUsers.ItemTemplate = roleTemplate;
                }

                viewModel.TypeLabel = type;

                customSearchBar.ClearEntryText();

                viewModel.LoadUsers();
            }
        }
    }
}
