/*
 * A Xamarin.Forms overlay that adds itself to a parent layout and shows a list with a search bar.
 * It reports the confirm or cancel choice to handlers the caller supplies. Callers call Initialize
 * or InitializeAndShow to store the title, the item lists and the callbacks in the view model, and
 * Show then copies CurrentItems into the bound ListItems. Pressing enter in the search bar filters
 * CurrentItems into ListItems, using either the supplied search delegate or a case-insensitive
 * ToString substring match. Confirm and cancel invoke the stored handlers and then Hide clears the
 * list, the title and the search text.
 */
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeletionListOverlayContentView : ContentView, ICustomSearchBar
    {

        private DeletionListOverlayViewModel viewModel;
        private Layout<View> parent;
        /// <summary>
        /// Set in Initialize from whether the first item is a RealmObject; an empty list gives
        /// false.
        /// </summary>
        private bool containsRealmObjects;

        public DeletionListOverlayContentView(Layout<View> parent)
        {
            InitializeComponent();

            viewModel = new DeletionListOverlayViewModel();
            BindingContext = viewModel;
            this.parent = parent;
            // The view inserts itself into the parent's children when constructed, so creating an
            // instance is enough to place it on screen.
            this.parent.Children.Add(this);
            this.lvDeletionList.GestureRecognizers.Add(new TapGestureRecognizer());
            SetupTapGestureRecognizers();
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.Show();
            // The view starts hidden and input-transparent, so the parent layout does not block
            // taps until Show is called.
            Hide();
        }
        void SetupTapGestureRecognizers() {
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += OnCancel;
            imgCancel.GestureRecognizers.Add(gestureRecognizer);

            gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += OnConfirm;
            imgConfirm.GestureRecognizers.Add(gestureRecognizer);
        }
        public void Show()
        {
            IsVisible = true;
            InputTransparent = false;
            // The parent's input transparency is switched together with this view's, so the parent
            // only captures touches while the overlay is visible.
            parent.InputTransparent = false;
            // A new collection is built here, so filtering ListItems later leaves CurrentItems
            // untouched.
            viewModel.ListItems = new ObservableCollection<object>(viewModel.CurrentItems);
            // Hide cleared Title, so it is restored from LastTitle.
            viewModel.Title = viewModel.LastTitle;
            lvDeletionList.SelectedItem = null;
        }
        public void Hide()
        {
            IsVisible = false;
            InputTransparent = true;
            parent.InputTransparent = true;
            viewModel.ListItems = new ObservableCollection<object>();
            viewModel.Title = string.Empty;
            customSearchBar.ClearEntryText();
            customSearchBar.Unfocus();
        }

        public void Initialize(string title, IEnumerable<object> listItems, EventHandler<SelectedItemChangedEventArgs> onConfirm, EventHandler onCancel = null, DeletionListOverlayViewModel.OnSearch onSearch = null)
        {
            viewModel.Title = title;
            viewModel.LastTitle = title;
            // Each ToList call makes its own list copy, so InitialItems and CurrentItems start as
            // separate lists. A null listItems throws here.
            viewModel.InitialItems = listItems.Where(i => true).ToList();
            viewModel.CurrentItems = listItems.Where(i => true).ToList();
            viewModel.ConfirmEvent = onConfirm;
            viewModel.CancelEvent = onCancel;
            viewModel.onSearch = onSearch;
            containsRealmObjects = listItems.FirstOrDefault() is RealmObject;
        }
        public void InitializeAndShow(string title, IEnumerable<object> listItems, EventHandler<SelectedItemChangedEventArgs> onConfirm, EventHandler onCancel = null, DeletionListOverlayViewModel.OnSearch onSearch = null)
        {
            Initialize(title, listItems, onConfirm, onCancel, onSearch);
            Show();
        }
        private void OnConfirm(object sender, EventArgs eventArgs)
        {
            // The confirm handler receives the whole CurrentItems sequence as the selected item,
            // with index -1, rather than a single tapped row.
            var selectedItemChangedEventArg = new SelectedItemChangedEventArgs(viewModel.CurrentItems.AsEnumerable(), -1);
            // A sender set through SetSender takes priority over the tapped image.
            viewModel.ConfirmEvent?.Invoke(viewModel.Sender ?? sender, selectedItemChangedEventArg);
            Hide();
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
            viewModel.CancelEvent?.Invoke(viewModel.Sender ?? sender, eventArgs);
            // After this assignment CurrentItems and InitialItems refer to the same list instance.
            viewModel.CurrentItems = viewModel.InitialItems;
            Hide();
        }
        public void SetSender(object sender)
        {
            this.viewModel.Sender = sender;
        }

        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            // If Initialize was never called there is nothing to filter, so the list is left as it
            // is.
            if (viewModel.CurrentItems == null)
            {
                return Task.FromResult(true);
            }
            if (!string.IsNullOrWhiteSpace(typedText))
            {
                if (viewModel.onSearch != null)
                {
                    // The delegate receives CurrentItems and the typed text unchanged, with no
                    // lowercasing.
                    var matchedItems = viewModel.onSearch(viewModel.CurrentItems, typedText);
                    viewModel.ListItems = new ObservableCollection<object>(matchedItems);
                }
                else
                {
                    // Both sides are lowercased, so typing "Ab" matches an item whose ToString
                    // gives "cabin".
                    typedText = typedText.ToLower();
                    // The Where clause only runs when the collection is built, inside this try. An
                    // exception from ToString, such as one raised by a null item, is swallowed and
                    // ListItems keeps its previous content.
                    try
                    {
                        if (containsRealmObjects)
                        {
                            var matchedItems = viewModel.CurrentItems.Where(realmObject => realmObject.ToString().ToLower().Contains(typedText));
                            viewModel.ListItems = new ObservableCollection<object>(matchedItems);
                        }
                        else
                        {
                            var matchedItems = viewModel.CurrentItems.Where(i => i.ToString().ToLower().Contains(typedText));
                            viewModel.ListItems = new ObservableCollection<object>(matchedItems);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            else
            {
                // Empty or whitespace input restores the full current list.
                viewModel.ListItems = new ObservableCollection<object>(viewModel.CurrentItems);
            }
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }

        public Task<bool> OnKeyboardInput(string typedText)
        {
            // Keystrokes are ignored, so filtering happens only when enter is pressed.
            return Task.FromResult(true);
        }
    }
}
