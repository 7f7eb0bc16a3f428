/*
 * Shows an overlay that lets the user pick injury types for one body part, adding itself to a
 * parent layout and toggling the visibility and input transparency of both. Show marks each item
 * selected if the injury manager already has it assigned, and snapshots those states. OK writes
 * the selected items back through the manager, while Cancel restores the snapshot. Both paths
 * switch the view model back to the regular injury list and hide the overlay before calling the
 * caller's callback. The search bar filters items by text within the list currently shown.
 */
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Models.IncidentManagement;
using quaveTix.UI.ViewModel.IncidentManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementInjuryTypeSelectionContentView : ContentView, ICustomSearchBar
    {
        private IncidentManagementInjuryTypeSelectionViewModel viewModel;
        private Layout<View> parent;
        /// <summary>
        /// Selection state of each item as set by Show, which OnCancel uses to undo toggles made
        /// since then.
        /// </summary>
        private Dictionary<UI.Models.InjuryTypeItem, bool> lastInjuryTypeItemsStates;
        private bool isParentInputTransparent;

        private Action onOk;
        private Action onCancel;

        public IncidentManagementInjuryTypeSelectionContentView(Layout<View> parent)
        {
            InitializeComponent();
            this.parent = parent;

            this.viewModel = new IncidentManagementInjuryTypeSelectionViewModel(ShowOtherInjuries, ShowInjuries);
            this.BindingContext = viewModel;

            isParentInputTransparent = this.parent.InputTransparent;

            lvInjuryOverview.GestureRecognizers.Add(new TapGestureRecognizer());

            // The view puts itself into the parent's children, so callers do not add it
            // themselves.
            this.parent.Children.Add(this);

            customSearchBar.SetEraseEntryButtonVisibility(true);
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.Show();

            SetupTapGestureRecognizers();

            // Starts hidden and non-interactive, so nothing is shown until Show is called.
            Hide();
        }

        private void SetupTapGestureRecognizers()
        {
            TapGestureRecognizer tgrOk = new TapGestureRecognizer();
            tgrOk.Tapped += OnOk;
            imgOk.GestureRecognizers.Add(tgrOk);
            TapGestureRecognizer tgrCancel = new TapGestureRecognizer();
            tgrCancel.Tapped += OnCancel;
            imgCancel.GestureRecognizers.Add(tgrCancel);
        }

        public void Show(RIncidentManagementBodyPart bodyPart, Action onOk, Action onCancel = null)
        {
            this.viewModel.BodyPart = bodyPart;
            this.onOk = onOk;
            this.onCancel = onCancel;

            this.IsVisible = true;
            this.InputTransparent = false;
            // The parent must stop being input transparent too, or taps would not reach this child
            // view.
            this.parent.InputTransparent = false;

            lastInjuryTypeItemsStates = new Dictionary<UI.Models.InjuryTypeItem, bool>();
            var assignedInjuryTypeItems = IncidentManagementInjuryManager.Instance.GetInjuryTypeItems(bodyPart);
            foreach (var injuryTypeItem in viewModel.InjuryTypeItems)
            {
                // An item is selected only when the manager returned a non-null list with an
                // injury type of the same id. For example, if the list holds ids 3 and 7, only
                // items with id 3 or 7 are selected, and a null list clears every item.
                injuryTypeItem.IsSelected = assignedInjuryTypeItems != null && assignedInjuryTypeItems.Any(i => i.InjuryType.id == injuryTypeItem.InjuryType.id);
                lastInjuryTypeItemsStates[injuryTypeItem] = injuryTypeItem.IsSelected;
            }
        }

        public void Hide()
        {
            customSearchBar.ClearEntryText();
            customSearchBar.Unfocus();
            this.IsVisible = false;
            this.InputTransparent = true;
            this.parent.InputTransparent = true;
        }

        private void OnOk(object sender, EventArgs eventArgs)
        {
            // Only items currently marked selected are passed for this body part.
            IncidentManagementInjuryManager.Instance.AssignInjuries(viewModel.BodyPart, viewModel.InjuryTypeItems.Where(i => i.IsSelected));
            ShowInjuries();
            Hide();

            onOk?.Invoke();
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
            foreach (var injuryTypeItem in viewModel.InjuryTypeItems)
            {
                // Items missing from the snapshot, such as any added to the list after Show, keep
                // their current selection.
                if (lastInjuryTypeItemsStates.ContainsKey(injuryTypeItem))
                {
                    injuryTypeItem.IsSelected = lastInjuryTypeItemsStates[injuryTypeItem];
                }
            }
            ShowInjuries();
            Hide();

            onCancel?.Invoke();
        }

        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            if (!string.IsNullOrWhiteSpace(typedText))
            {
                // Matching is case-insensitive on the item's text and limited to the category now
                // shown. For example, typing "cut" finds "Deep Cut" only among regular injuries
                // when other injuries are hidden. Blank text resets the list to every item of both
                // categories.
                viewModel.ListItems = viewModel.InjuryTypeItems.Where(i => i.InjuryType.IsOtherInjury == viewModel.AreOtherInjuriesVisible && i.InjuryType.ToString().ToLower().Contains(typedText.ToLower())).ToList();
            }
            else
            {
                viewModel.ListItems = viewModel.InjuryTypeItems;
            }
            return Task.FromResult(true);
        }

        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }

        private void ShowOtherInjuries()
        {
            viewModel.SwitchToOtherInjuries();
        }

        private void ShowInjuries()
        {
            viewModel.SwitchToInjuries();
        }

        private void OnOtherInjuryChanged(object sender, TextChangedEventArgs eventArgs)
        {
            // The add icon turns green once the other-injury text is not blank, and gray
            // otherwise.
            imgOtherInjury.Foreground = string.IsNullOrWhiteSpace(eventArgs.NewTextValue) ? Color.Gray : Color.Green;
        }

        private void OnAddOtherInjuryTapped(object sender, EventArgs eventArgs)
        {
            // Tapping the add icon and finishing the entry both add the view model's current
            // other-injury text.
            viewModel.AddOtherInjury(viewModel.OtherInjury);
        }


        private void OnOtherInjuryCompleted(object sender, EventArgs eventArgs)
        {
            viewModel.AddOtherInjury(viewModel.OtherInjury);
        }
    }
}
