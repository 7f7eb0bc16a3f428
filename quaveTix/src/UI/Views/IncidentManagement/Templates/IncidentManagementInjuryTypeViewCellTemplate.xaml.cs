/*
 * Acts as a list cell: a tap on its selection grid toggles a marker image between hidden and shown
 * and writes that state to the bound injury-type item.
 */
using quaveTix.UI.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementInjuryTypeViewCellTemplate : ViewCell
    {
        public IncidentManagementInjuryTypeViewCellTemplate()
        {
            InitializeComponent();
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += OnSelectionGridTapped;

            gridSelection.GestureRecognizers.Add(gestureRecognizer);

            View.GestureRecognizers.Add(new TapGestureRecognizer());
        }

        void OnSelectionGridTapped(object sender, EventArgs eventArgs)
        {
            var injuryType = BindingContext as InjuryTypeItem;
            // Opacity 0 becomes 1, and any other value, e.g. 0.5, becomes 0.
            this.imgSelection.Opacity = imgSelection.Opacity.Equals(0) ? 1 : 0;
            // Selection is read back from the image, so the item matches what the cell shows.
            injuryType.IsSelected = this.imgSelection.Opacity.Equals(1);
        }
    }
}
