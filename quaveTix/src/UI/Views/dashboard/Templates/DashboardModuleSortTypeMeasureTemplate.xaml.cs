using System;
using System.Linq;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Measures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.dashboard.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardModuleSortTypeMeasureTemplate : ViewCell
    {
        private readonly Realm realm;

        /// <summary>
        /// The realm field is null at this point, so every new cell fetches its instance from
        /// DBManager.
        /// </summary>
        public DashboardModuleSortTypeMeasureTemplate()
        {
            InitializeComponent();
            if (realm == null)
            {
                realm = DBManager.GetInstance();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            object bindingContext = BindingContext;

            // Get our binding context object. We are going to use it
            // throughout the rest of the method, so let's set it up as
            // a DashboardItem local variable.
            var viewModel = bindingContext as DashboardViewModel.DashboardItem;
            if (viewModel != null)
            {
                // Cells are reused across items. Without clearing, actions from the earlier item
                // would pile up next to the new ones, or stay on an item that has none.
                if (ContextActions != null && ContextActions.Any())
                {
                    ContextActions.Clear();
                }

                if (viewModel.HasContextActions)
                {
                    // If we have context actions that need to be created,
                    // we create new ones.
                    foreach (var contextActionItem in viewModel.ContextActions)
                    {
                        var mi = new MenuItem
                        {
                            Text = contextActionItem.Key,
                            IsDestructive = contextActionItem.Value
                        };
                        
                        // Binding "." passes the cell's current item as the command parameter, and
                        // that follows later rebinds.
                        mi.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        
                        // Ensure cell reacts on menu click
                        mi.Clicked += (sender, e) =>
                        {
                            var sendingMenuItem = (MenuItem) sender;
                            // The click handler posts to the main thread so the page reacts after
                            // the menu has closed.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The Realm object may have been deleted between binding and the
                                // tap, so validity is checked again inside the handler.
                                if (viewModel.rDashboard != null && viewModel.rDashboard.IsValid)
                                {
                                    string actionType = viewModel.rDashboard.Type;
                                    string perform = sendingMenuItem.Text;
                                    // The key pairs the dashboard item type with the tapped menu
                                    // text, so menu texts must be unique per type.
                                    var contextActionClickName = 
                                        new System.Collections.Generic.KeyValuePair<string, string>(actionType, perform);
                                    viewModel.OnContextActionClicked(contextActionClickName);
                                }
                            });
                        };
                        ContextActions?.Add(mi);
                    }
                }

                // ------
                // Here's where we modify template elements to display the
                // data that we want. We can get what we need from the dashboard
                // item DetailsObjectId field
                // ------
                if (viewModel.rDashboard != null && viewModel.rDashboard.IsValid)
                {
                    var rMeasure = realm?.Find<RMeasureDetail>(viewModel.rDashboard.DetailsObjectId);

                    if (rMeasure == null)
                    {
                        // Leaving early keeps whatever id, date and icon the recycled cell last
                        // showed, since nothing is reset before this point.
                        return;
                    }

                    label_id_value.Text = rMeasure.id.ToString();

                    // Since there is no targetDate with continuous measures --> no need for date information
                    if (!rMeasure.intervalType.Equals("CONTINUOUS"))
                    {
                        try
                        { 
                            label_date.Text = DateFormatter.Format(DateTime.Parse(rMeasure.dateTarget));
                        }
                        catch (FormatException)
                        {
                            // An unparsable target date shows an empty label rather than throwing
                            // out of the binding.
                            label_date.Text = ""; 
                        }
                    }
                    else
                    {
                        label_date.Text = "";
                    }
                    // For any status not listed here the icon is left unchanged.
                    if (rMeasure.status.Equals("DONE"))
                    {
                        image_status.Source = "ic_done";
                    }
                    else if (rMeasure.status.Equals("OPEN"))
                    {
                        image_status.Source = "ic_status_offen";
                    }
                    else if (rMeasure.status.Equals("WARNING"))
                    {
                        image_status.Source = "ic_status_zeitnah_erledigen";
                    }
                    else if (rMeasure.status.Equals("OVERDUE"))
                    {
                        image_status.Source = "ic_status_erledigen";
                    }
                    else if (rMeasure.status.Equals("DECLINED"))
                    {
                        image_status.Source = "ic_declined";
                    }

                    // The row is dimmed only while the control check is DONE and the measure is
                    // queued; otherwise it is shown in full.
                    if ((rMeasure.execution != null && rMeasure.execution.control != null) && rMeasure.execution.control.status == "DONE")
                    {
                        CheckForQueuedAndCompletedMeasure(rMeasure.ObjectId);
                    }
                    else
                    {
                        gridRoot.Opacity = 1;
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void CheckForQueuedAndCompletedMeasure(string objectId)
        {
            var item = realm.All<RQueueItem>().FirstOrDefault(i => i.RealmObjectObjectId.Equals(objectId));
            // Opacity is set on every bind, so a recycled cell loses the dimming once its check is
            // no longer queued. Only the first queue entry whose RealmObjectObjectId matches is
            // needed.
            gridRoot.Opacity = item != null ? Units.QueueItemTransparency : 1;
        }
    }
}
