/*
 * Renders one dashboard entry for a training instruction as a list cell. Each time the cell is
 * bound to a new item, it rebuilds the context menu from that item's action dictionary. It then
 * looks up the linked RInstruction in the Realm database by the item's DetailsObjectId and fills
 * in the date range, title styling and status icon. The Realm handle is fetched once in the
 * constructor and reused for every rebind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Realms;

using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;

using Xamarin.Forms;

namespace quaveTix.UI.Views.dashboard.Templates
{
    public partial class DashboardDateSortTypeTrainingTemplate : ViewCell
    {
        /// <summary>
        /// Realm instance kept for the lifetime of the cell, so recycled cells reuse it for every
        /// lookup rather than reopening the database.
        /// </summary>
        readonly Realm realm;
        public DashboardDateSortTypeTrainingTemplate()
        {
            InitializeComponent();

            if (realm == null)
            {
                realm = Core.DBManager.GetInstance();
            }
        }

        /// <summary>
        /// List cells can be recycled, so this runs once for each item the cell displays and must
        /// reset whatever the previous item set.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var bindingContext = BindingContext;
            if (bindingContext is DashboardViewModel.DashboardItem item)
            {
                // Clearing first stops menu items from piling up when a recycled cell is rebound
                // to another item.
                if (ContextActions != null && ContextActions.Any())
                {
                    ContextActions.Clear();
                }

                if (item.HasContextActions)
                {
                    // Each entry's key becomes the menu text and its bool value marks the item as
                    // destructive.
                    foreach (var kvp in item.ContextActions)
                    {
                        var menuItem = new MenuItem
                        {
                            Text = kvp.Key,
                            IsDestructive = kvp.Value
                        };

                        menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        // The handler captures this item and reports a pair made of the dashboard
                        // Type and the clicked text, for example (Type, "Delete"). The check skips
                        // the callback if the Realm record has since been deleted or invalidated.
                        menuItem.Clicked += (sender, e) =>
                        {
                            var mi = (MenuItem)sender;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (item.rDashboard != null && item.rDashboard.IsValid)
                                {
                                    string key = item.rDashboard.Type;
                                    string value = mi.Text;
                                    var pair = new KeyValuePair<string, string>(key, value);
                                    item.OnContextActionClicked(pair);
                                }
                            });
                        };
                        ContextActions?.Add(menuItem);
                    }
                }

                // If the record is invalid or the instruction is not found, the labels and icon
                // are left exactly as the previous binding set them.
                if (item.rDashboard != null && item.rDashboard.IsValid)
                {
                    string instructionId = item.rDashboard.DetailsObjectId;
                    var instructionObj = realm?.Find<RInstruction>(instructionId);
                    if (instructionObj == null) { return; }

                    //date
                    try
                    {
                        // Both timestamps are parsed with DateTime.Parse under the current
                        // culture. A FormatException is logged, and the date label then keeps its
                        // old text.
                        label_date.Text = DateFormatter.Format(DateTime.Parse(instructionObj.utStart)) + " - " + DateFormatter.Format(DateTime.Parse(instructionObj.utEnd));
                    }
                    catch (FormatException e)
                    {
                        Logger.WriteLine(e.Message);
                    }

                    //state
                    if (instructionObj.utSpecialStatus.Equals("open"))
                    {
                        // "open" and "soon" both get a bold black title and differ only in icon.
                        // "abort" gets a plain gray title with its own icon.
                        label_title.FontAttributes = FontAttributes.Bold;
                        label_title.TextColor = Color.Black;
                        image_status.Source = "ic_status_start.png";
                    }
                    else if (instructionObj.utSpecialStatus.Equals("soon"))
                    {
                        label_title.FontAttributes = FontAttributes.Bold;
                        label_title.TextColor = Color.Black;
                        image_status.Source = "ic_status_zeitnah_erledigen.png";
                    }
                    else if (instructionObj.utSpecialStatus.Equals("abort"))
                    {
                        label_title.FontAttributes = FontAttributes.None;
                        label_title.TextColor = Color.Gray;
                        image_status.Source = "ic_status_abgebrochen.png";
                    }
                    else
                    {
                        // Any status not matched above falls through here, including values that
                        // differ only in case, since Equals is ordinal.
                        label_title.FontAttributes = FontAttributes.None;
                        label_title.TextColor = Color.Gray;
                        image_status.Source = "ic_status_abgelaufen.png";
                    }
                }
            } 
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
