/*
 * Shows a selectable list of injury groups from the shared injury manager as an overlay inside a
 * given parent layout. The constructor adds the view to that parent and starts it hidden. Show
 * backs up the manager's injuries, loads them into the list, stores the callbacks and makes the
 * overlay and its parent take input. OK hides and calls its callback; Cancel hides, restores the
 * backup and then calls its callback, so Show must run before either.
 */
using System;
using quaveTix.Manager;
using quaveTix.UI.ViewModel.IncidentManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement
{
    /// <summary>
    /// Displays all injuries in list and lets user choose an injury. Must be initiated once with <see cref="IncidentManagementInjuryOverviewContentView"/>.
    /// Then is shown with the <see cref="ContentView.IsVisible"/> set to true. When then finished interacting with it will set its <see cref="ContentView.IsVisible"/> to false itself again.
    /// </summary>
    public partial class IncidentManagementInjuryOverviewContentView : ContentView
    {
        private readonly IncidentManagementInjuryOverviewContentViewViewModel viewModel;
        private readonly Layout<View> parent;
        private Action onOk;
        private Action onCancel;

        public IncidentManagementInjuryOverviewContentView(Layout<View> parent)
        {
            InitializeComponent();

            viewModel = new IncidentManagementInjuryOverviewContentViewViewModel();
            BindingContext = viewModel;

            this.parent = parent;
            lvInjuries.GestureRecognizers.Add(new TapGestureRecognizer());

            // The view adds itself to the parent, so callers only construct it and call Show.
            this.parent.Children.Add(this);

            SetupTapGestureRecognizers();

            Hide();
        }

        private void SetupTapGestureRecognizers()
        {
            TapGestureRecognizer imgOkTapGestureRecognizer = new TapGestureRecognizer();
            imgOkTapGestureRecognizer.Tapped += OnOk;
            imgOk.GestureRecognizers.Add(imgOkTapGestureRecognizer);

            TapGestureRecognizer imgCancelTapGestureRecognizer = new TapGestureRecognizer();
            imgCancelTapGestureRecognizer.Tapped += OnCancel;
            imgCancel.GestureRecognizers.Add(imgCancelTapGestureRecognizer);
        }

        public void Show(Action onOk, Action onCancel = null)
        {
            // The backup is taken before the list is shown so that Cancel can undo changes made
            // while it is open.
            IncidentManagementInjuryManager.Instance.BackUpInjuries();

            // A new collection is built on each Show, so the list reflects the manager's injuries
            // at that moment.
            viewModel.ListItems = new System.Collections.ObjectModel.ObservableCollection<UI.Models.InjuryTypeGroup>(IncidentManagementInjuryManager.Instance.Injuries);
            
            this.onOk = onOk;
            this.onCancel = onCancel;

            IsVisible = true;

            InputTransparent = false;
            // The parent is switched as well; Hide sets both back to transparent so the hidden
            // overlay takes no input.
            parent.InputTransparent = false;
        }

        public void Hide()
        {
            IsVisible = false;

            InputTransparent = true;
            parent.InputTransparent = true;
        }

        private void OnOk(object sender, EventArgs eventArgs)
        {
            Hide();

            onOk?.Invoke();
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
            Hide();

            // This relies on the backup made in Show.
            IncidentManagementInjuryManager.Instance.RestoreInjuries();

            onCancel?.Invoke();
        }
    }
}
