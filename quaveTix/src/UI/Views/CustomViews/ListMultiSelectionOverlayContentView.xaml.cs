/*
 * An overlay for picking several entries from a list: it adds itself to a parent layout and
 * switches visibility and input transparency on itself and that parent. Show keeps two copies of
 * the caller's items in the view model: Items is the full set and ListItems is what is displayed.
 * The search bar calls OnKeyboardEnterClicked, which filters ListItems against Items. Ok reads
 * each item's IsSelected property by reflection and passes the selected items to the caller's
 * handler, while Cancel restores the selection states backed up in Show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListMultiSelectionOverlayContentView : ContentView, ICustomSearchBar
    {
        private readonly ListMultiSelectionOverlayViewModel viewModel;
        private readonly Layout<View> parent;

        private readonly DataTemplate defaultItemTemplate;

        private bool isParentInputTransparent;

        /// <summary>
        /// Set in Show from the type of the first item, and picks the filter branch in
        /// OnKeyboardEnterClicked.
        /// </summary>
        private bool containsRealmObjects;

        /// <summary>
        /// True when Show received a ListMultiSelectionItems, so OnOk hands the selection back
        /// wrapped in that same type.
        /// </summary>
        private bool isMultiSelectionItemSource;

        /// <summary>
        /// Replaced on each Show. OnOk calls it with the selected items, and OnDeselectAll calls it
        /// with null.
        /// </summary>
        private EventHandler<SelectedItemChangedEventArgs> onOk;
        private Action onCancel;

        public OnSearch onSearch;

        /// <summary>
        /// A custom filter. It receives the currently displayed ListItems, not the full Items, so
        /// each search narrows the previous result.
        /// </summary>
        public delegate List<object> OnSearch(List<object> items, string searchText);

        /// <summary>
        /// The overlay inserts itself into the parent and ends with Hide, so it starts invisible
        /// and the parent ignores input. The template from XAML is kept so ResetItemTemplate can
        /// undo SetItemTemplate.
        /// </summary>
        public ListMultiSelectionOverlayContentView(Layout<View> parent)
        {
            InitializeComponent();
            this.parent = parent;

            viewModel = new ListMultiSelectionOverlayViewModel();
            BindingContext = viewModel;

            isParentInputTransparent = this.parent.InputTransparent;
            defaultItemTemplate = lvMultiSelection.ItemTemplate;
            lvMultiSelection.GestureRecognizers.Add(new TapGestureRecognizer());

            this.parent.Children.Add(this);

            customSearchBar.SetEraseEntryButtonVisibility(true);
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.Show();

            SetupTapGestureRecognizers();

            Hide();
        }

        /// <summary>
        /// Ok and Cancel are images, so each needs its own tap recognizer.
        /// </summary>
        private void SetupTapGestureRecognizers()
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnOk;
            imgOk.GestureRecognizers.Add(tapGesture);

            tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnCancel;
            imgCancel.GestureRecognizers.Add(tapGesture);
        }

        /// <summary>
        /// Only the first item is checked for an IsSelected property. If items is null or empty,
        /// the first item is null, or the property is missing, both lists become empty. For
        /// example, three objects without IsSelected log a message and show an empty list.
        /// </summary>
        public void Show(string title, IEnumerable<object> items, EventHandler<SelectedItemChangedEventArgs> onOk,
            Action onCancel = null, OnSearch onSearch = null)
        {
            bool areItemsValid = false;
            if (items != null && items.Any())
            {
                object firstItem = items.FirstOrDefault();
                if (firstItem != null)
                {
                    PropertyInfo selectionProperty = firstItem.GetType().GetProperties()
                        .FirstOrDefault(p => p.Name == "IsSelected");
                    
                    if (selectionProperty == null)
                    {
                        Logger.WriteLine("'IsSelected' property is missing in item object!");
                    }
                    else
                    {
                        areItemsValid = true;
                    }
                }
            }

            viewModel.Title = title;
            viewModel.Items = areItemsValid ? items.ToList() : new List<object>();
            viewModel.ListItems = areItemsValid ? items.ToList() : new List<object>();
            // This and containsRealmObjects are taken from the passed items even when they were
            // rejected above.
            isMultiSelectionItemSource = items is ListMultiSelectionItems;
            // Must run after Items is set, so that OnCancel has these states to restore.
            viewModel.BackupSelectionStates();

            this.onOk = onOk;
            this.onCancel = onCancel;
            this.onSearch = onSearch;

            containsRealmObjects = items?.FirstOrDefault() is Realms.RealmObject;

            // The parent has to stop being input transparent as well, or taps never reach the
            // overlay.
            IsVisible = true;
            InputTransparent = false;
            this.parent.InputTransparent = false;
        }

        /// <summary>
        /// Clears the search so the next Show starts unfiltered. Making the parent input
        /// transparent lets touches pass through the hidden overlay.
        /// </summary>
        public void Hide()
        {
            customSearchBar.ClearEntryText();
            customSearchBar.Unfocus();
            viewModel.Title = " ";
            IsVisible = false;
            InputTransparent = true;
            this.parent.InputTransparent = true;
        }

        private void OnOk(object sender, EventArgs eventArgs)
        {
            // Hiding first clears the search text; the full set in Items is read below, so
            // selected entries hidden by the last filter are collected too.
            Hide();
            IEnumerable<object> selectedItems = Enumerable.Empty<object>();
            // Items without an IsSelected property are skipped. The property must be a bool,
            // because its value is unboxed with a direct cast.
            foreach (object viewModelItem in viewModel.Items)
            {
                PropertyInfo selectionProperty = viewModelItem.GetType().GetProperties()
                    .FirstOrDefault(p => p.Name == "IsSelected");
                if (selectionProperty != null)
                {
                    bool isSelected = (bool) selectionProperty.GetValue(viewModelItem, null);
                    if (isSelected)
                    {
                        selectedItems = selectedItems.Append(viewModelItem);
                    }
                }
            }

            if (isMultiSelectionItemSource)
            {
                selectedItems = new ListMultiSelectionItems(selectedItems);
            }

            // The index is -1 because a multi-selection has no single position.
            SelectedItemChangedEventArgs args = new SelectedItemChangedEventArgs(selectedItems, -1);
            onOk?.Invoke(this, args);

            // With Items null, OnKeyboardEnterClicked returns early until the next Show.
            viewModel.Items = null;
            viewModel.ListItems = null;
        }

        /// <summary>
        /// States are restored before hiding, so the edits made during this session are discarded.
        /// onCancel is optional.
        /// </summary>
        private void OnCancel(object sender, EventArgs eventArgs)
        {
            viewModel.RestoreSelectionStates();
            Hide();
            onCancel?.Invoke();
        }

        /// <summary>
        /// Clears every item and reports null, not an empty list, to onOk. Unlike OnOk, it calls
        /// the handler before hiding and leaves Items in place.
        /// </summary>
        private void OnDeselectAll(object sender, EventArgs eventArgs)
        {
            viewModel.SelectAllItems(false);
            onOk?.Invoke(this, new SelectedItemChangedEventArgs(null, -1));
            Hide();
        }

        /// <summary>
        /// Public entry to the deselect-and-close path; the event arguments are passed as null.
        /// </summary>
        public void DeselectAll()
        {
            OnDeselectAll(this, null);
        }

        /// <summary>
        /// Only marks the items; the overlay stays open until Ok or Cancel.
        /// </summary>
        private void OnSelectAll(object sender, EventArgs eventArgs)
        {
            viewModel.SelectAllItems(true);
        }

        /// <summary>
        /// The ref parameter is only read.
        /// </summary>
        public void SetItemTemplate(ref DataTemplate itemTemplate)
        {
            lvMultiSelection.ItemTemplate = itemTemplate;
        }

        public void ResetItemTemplate()
        {
            lvMultiSelection.ItemTemplate = defaultItemTemplate;
        }

        public void SelectAll(bool select = true)
        {
            viewModel.SelectAllItems(select);
        }

        public void SetLinebreakMode(LineBreakMode lineBreakMode)
        {
            viewModel.LineBreakMode = lineBreakMode;
        }

        /// <summary>
        /// Every path returns true. Without onSearch, the match is a case-insensitive substring
        /// test on each item's ToString over the full Items. For example, "AB" matches an item that
        /// prints as "Cab". Both branches filter the same way. If an exception is thrown, ListItems
        /// keeps its previous contents.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            if (viewModel.Items == null)
            {
                return Task.FromResult(true);
            }

            if (!string.IsNullOrWhiteSpace(typedText))
            {
                if (onSearch != null)
                {
                    viewModel.ListItems = onSearch(viewModel.ListItems, typedText);
                }
                else
                {
                    typedText = typedText.ToLower();
                    try
                    {
                        if (containsRealmObjects)
                        {
                            viewModel.ListItems = viewModel.Items
                                .Where(realmObject =>
                                    realmObject.ToString().ToLower().Contains(typedText))
                                .ToList();
                        }
                        else
                        {
                            viewModel.ListItems = viewModel.Items
                                .Where(i =>
                                    i.ToString().ToLower().Contains(typedText))
                                .ToList();
                        }
                    }
                    catch (Exception)
                    {
                        // No results, ignore
                    }
                }
            }
            else
            {
                // Blank or whitespace text restores the full list.
                viewModel.ListItems = viewModel.Items;
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Typing does not filter anything; only Enter does.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }

        /// <summary>
        /// Callers can pass this type to Show to get their selection back in the same type. Its
        /// members read each item's IsSelected by reflection.
        /// </summary>
        public class ListMultiSelectionItems : List<object>
        {
            public ListMultiSelectionItems()
            {
            }

            public ListMultiSelectionItems(IEnumerable items) : base(items.Cast<object>())
            {
            }

            /// <summary>
            /// The item is found by reference equality. The result is false if the item is not in
            /// the list, has no IsSelected property, or that property does not hold true.
            /// </summary>
            public bool IsSelected(object o)
            {
                object item = this.FirstOrDefault(i => i == o);
                if (item != null)
                {
                    PropertyInfo isSelectedProperty =
                        item.GetType().GetProperties().FirstOrDefault(p => p.Name == "IsSelected");
                    if (isSelectedProperty != null)
                    {
                        object result = isSelectedProperty.GetValue(item);
                        return result is bool && (bool) result;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Joins the ToString of the selected items with newlines. For example, with A and C
            /// selected the result is "A\nC", and with nothing selected it is an empty string.
            /// </summary>
            public override string ToString()
            {
                string result = string.Empty;
                bool isFirst = true;
                foreach (object item in this)
                {
                    PropertyInfo isSelectedProperty =
                        item.GetType().GetProperties().FirstOrDefault(p => p.Name == "IsSelected");
                    if (isSelectedProperty != null)
                    {
                        object o = isSelectedProperty.GetValue(item);
                        if (o is bool && (bool) o)
                        {
                            result += isFirst ? item : $"\n{item}";
                            isFirst = false;
                        }
                    }
                }

                return result;
            }
        }
    }
}
