/*
 * Lets the user pick a place or an inspection object in an overlay hosted in a given Grid and
 * turns the choice into a relation request. A caller sets the two callbacks, then calls one of the
 * Handle methods, each of which creates a new overlay and keeps it in a field so the matching
 * selection handler can hide it. A real selection hides the overlay and passes a relation type
 * constant plus the item's id to CreateRelationCallback. Closing the overlay, or a selection that
 * is not of the expected item type, reports SelectionFinishedCallback instead and creates nothing.
 */
using System;
using System.Threading.Tasks;
using quaveTix.Core;
using static quaveTix.Core.PlaceManager;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using Xamarin.Forms;

namespace quaveTix.UI.Views.SysConfig
{
    public class RelationHelper
    {
        /// <summary>
        /// Passed as the first argument to CreateRelationCallback to tell which kind of item was
        /// chosen.
        /// </summary>
        public const string RELATION_TYPE_PLACE = "Place";
        public const string RELATION_TYPE_INVENTORY = "Inventory";

        public Action SelectionFinishedCallback { get; set; }
        /// <summary>
        /// Receives the relation type constant and the selected item's id.
        /// </summary>
        public Func<string, string, Task> CreateRelationCallback { get; set; }

        PlaceSelectionOverlayContentView placeSelectionOverlayContentView;
        InspectionObjectSelectionContentView inspectionObjectSelectionContentView;

        public RelationHelper()
        {

        }

        public void HandlePlaceSelection(Grid container)
        {
            placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceModule.none, container);
            placeSelectionOverlayContentView.EnableCloseButton(true);
            placeSelectionOverlayContentView.ShowBorders(true);
            placeSelectionOverlayContentView.ShowToolbar(true);
            placeSelectionOverlayContentView.EnableAutoHide(false);

            placeSelectionOverlayContentView.Show(
                OnPlaceSelected,
                false,
                (sender, args) =>
                {
                    // Closing hides the overlay, then reports completion without creating a
                    // relation.
                    placeSelectionOverlayContentView.Hide();
                    SelectionFinishedCallback?.Invoke();
                });
        }

        public async Task HandleInspectionSelection(Grid container)
        {
            inspectionObjectSelectionContentView = new InspectionObjectSelectionContentView(container);
            inspectionObjectSelectionContentView.EnableCloseButton(true);
            inspectionObjectSelectionContentView.ShowBorders(true);
            inspectionObjectSelectionContentView.EnableAutoHide(false);

            await inspectionObjectSelectionContentView.Show(
                OnInspectionObjectSelected, 
                (sender, args) => { SelectionFinishedCallback?.Invoke(); });
        }

        void OnPlaceSelected(object sender, SelectedItemChangedEventArgs args)
        {
            placeSelectionOverlayContentView.Hide();

            // The cast gives null for a missing selection or any item that is not an RPlace, which
            // ends the flow without a relation.
            var place = args.SelectedItem as RPlace;

            if (place == null)
            {
                SelectionFinishedCallback?.Invoke();
                return;
            }

            CreateRelationCallback?.Invoke(RELATION_TYPE_PLACE, place.pId);
        }

        void OnInspectionObjectSelected(object sender, SelectedItemChangedEventArgs args)
        {
            inspectionObjectSelectionContentView.Hide();

            var inspectionObject = args.SelectedItem as RInspectionObject;

            if (inspectionObject == null)
            {
                SelectionFinishedCallback?.Invoke();
                return;
            }

            // Inspection objects are reported under the inventory type, using their Oid as the id.
            CreateRelationCallback?.Invoke(RELATION_TYPE_INVENTORY, inspectionObject.Oid);
        }
    }
}
