/*
 * Renders one dashboard row for a measure. When the cell's binding context becomes a dashboard
 * item, it rebuilds the row's context menu from the item's action map, looks up the linked measure
 * detail in the local Realm database, and fills in the id, target date and status icon. Menu
 * clicks are passed back to the item on the main thread as a pair of the dashboard type and the
 * clicked menu text. Rows whose execution control is done are dimmed if a queue item already
 * refers to the measure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Measures;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.Views.dashboard.Templates
{
    public partial class DashboardDateSortTypeMeasureTemplate : ViewCell
    {
        private readonly Realm realm;

        public DashboardDateSortTypeMeasureTemplate()
        {
            InitializeComponent();

            if (realm == null)
            {
                // The Realm instance is taken once per cell and reused for every later binding
                // change and queue lookup.
                realm = DBManager.GetInstance();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            object bindingContext = BindingContext;
            if (!(bindingContext is DashboardViewModel.DashboardItem dashboardItem))
            {
                return;
            }

            // Cells can be rebound to other items, so old menu entries are removed first;
            // otherwise each rebinding would add another copy of the actions.
            if(ContextActions != null && ContextActions.Any())
            {
                ContextActions.Clear();
            }

            if (dashboardItem.HasContextActions)
            {

                foreach (var item in dashboardItem.ContextActions)
                {
                    // Each action's key becomes the visible menu text, and its boolean value marks
                    // the entry as destructive.
                    MenuItem mnu = new MenuItem
                    {
                        Text = item.Key,
                        IsDestructive = item.Value
                    };

                    mnu.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    mnu.Clicked += (sender, e) =>
                    {
                        MenuItem mi = (MenuItem)sender;
                        // The handler reads the Realm object again inside this dispatch, so it
                        // checks validity there; the object may have been deleted between binding
                        // and click.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (dashboardItem.rDashboard != null &&
                                dashboardItem.rDashboard.IsValid)
                            {
                                // The click is reported as the dashboard's type paired with the
                                // menu text, so the item identifies the chosen action by its
                                // label.
                                string key = dashboardItem.rDashboard.Type;
                                string value = mi.Text;
                                KeyValuePair<string, string> tuple = new KeyValuePair<string, string>(key, value);
                                
                                dashboardItem.OnContextActionClicked(tuple);
                            }
                        });
                    };

                    if (ContextActions != null) ContextActions.Add(mnu);
                }
            }

            if (dashboardItem.rDashboard != null &&
                dashboardItem.rDashboard.IsValid)
            {
                // The lookup uses the primary key. If no detail is found, the method returns and
                // the labels and image keep whatever they showed before.
                RMeasureDetail measureDetail = realm?.Find<RMeasureDetail>(dashboardItem.rDashboard.DetailsObjectId);
                
                if (measureDetail == null) return;

                label_id_value.Text = measureDetail.id.ToString();
                
                // Don't show date when intervalType == "CONTINUOUS"
                if (!measureDetail.intervalType.Equals("CONTINUOUS"))
                {
                    try
                    {
                        // DateTime.Parse throws FormatException on unparseable text; that case is
                        // caught and the date is left blank.
                        label_date.Text = DateFormatter.Format(DateTime.Parse(measureDetail.dateTarget));
                    }
                    catch(FormatException)
                    {
                        label_date.Text = "";
                    }
                }
                else
                {
                    label_date.Text = "";
                }
                
                // A status that matches none of these five values leaves the image source
                // unchanged.
                if (measureDetail.status.Equals("DONE"))
                {
                    image_status.Source = "ic_done";
                }
                else if (measureDetail.status.Equals("OPEN"))
                {
                    image_status.Source = "ic_status_offen";
                }
                else if (measureDetail.status.Equals("WARNING"))
                {
                    image_status.Source = "ic_status_zeitnah_erledigen";
                }
                else if (measureDetail.status.Equals("OVERDUE"))
                {
                    image_status.Source = "ic_status_erledigen";
                }
                else if (measureDetail.status.Equals("DECLINED"))
                {
                    image_status.Source = "ic_declined";
                }

                // if dashboard entry exists and exec control status is completed
                // check if this measure is queued already so we can grey-out everything
                if ((measureDetail?.execution?.control != null && measureDetail.execution.control.status == "DONE"))
                {
                    CheckForQueuedAndCompletedMeasure(measureDetail.ObjectId);
                }
                else
                {
                    gridRoot.Opacity = 1;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        
        private void CheckForQueuedAndCompletedMeasure(string objectId)
        {
            // Scans all queue items for one whose stored object id equals this measure's id. A
            // match dims the row to Units.QueueItemTransparency; no match restores full opacity.
            RQueueItem queueItem = realm.All<RQueueItem>().FirstOrDefault(i =>
                    i.RealmObjectObjectId.Equals(objectId));

            gridRoot.Opacity = queueItem != null ? Units.QueueItemTransparency : 1;
        }
    }
}
