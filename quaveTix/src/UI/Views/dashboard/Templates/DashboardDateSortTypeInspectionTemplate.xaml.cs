/*
 * Shows one inspection entry of the dashboard list. The constructor sets the localized captions
 * and gets a database handle. When the binding context becomes a DashboardViewModel.DashboardItem,
 * the cell rebuilds its context menu from the item's actions, fills in the date, and looks up the
 * details record by DetailsObjectId to fill the serial number, type and status styling. A menu
 * click goes to the main thread and passes the dashboard type and the clicked menu text back to
 * the item.
 */
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.Labels;
using quaveTix.UI.Views.dashboard;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.dashboard.Templates {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardDateSortTypeInspectionTemplate : ViewCell {

		readonly Realm realm;

		/// Constructor
		public DashboardDateSortTypeInspectionTemplate() {
			InitializeComponent();

			label_serial_number.Text = LabelManager.Instance.GetLabel<RInspectionLabels>("ilbMainInventorySerial", false);
			LabelInspectionType.Text = LocalizationPortableLib.Localize.GetString("dashboard_item_inspection_type_label");

			if (realm == null) {
				realm = DBManager.GetInstance();
			}
		}

		protected override void OnBindingContextChanged() {
			base.OnBindingContextChanged();
			object bindingContext = BindingContext;
			var dashboardItem = bindingContext as DashboardViewModel.DashboardItem;
			if (dashboardItem == null) { return; }

			// Remove old context actions if necessary
			if (ContextActions != null && ContextActions.Any()) {
				// A cell can be rebound to another item, so old menu entries are cleared first;
				// otherwise they would pile up.
				ContextActions.Clear();
			}

			if (dashboardItem.HasContextActions) {
				// Each key becomes the menu text and its value marks the entry as destructive.
				foreach (KeyValuePair<string, bool> c in dashboardItem.ContextActions) {
					MenuItem menuItem = new MenuItem {
						Text = c.Key,
						IsDestructive = c.Value
					};
					menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
					menuItem.Clicked += (sender, e) => {
						var mi = (MenuItem)sender;
						Device.BeginInvokeOnMainThread(() => {
							// Checked again at click time because the record may have become
							// invalid after binding.
							if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid) {
								KeyValuePair<string, string> dType = new KeyValuePair<string, string>(dashboardItem.rDashboard.Type, mi.Text);
								dashboardItem.OnContextActionClicked(dType);
							}
						});
					};
					ContextActions?.Add(menuItem);
				}
			}
			if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid) {
				try {
					// Date
					label_date.Text = DateFormatter.Format(DateTime.Parse(dashboardItem.rDashboard.Date));
				} catch (FormatException m) {
					// An unparseable date is only logged, and label_date keeps whatever text it
					// had before.
					UI.Helper.Logger.WriteLine(m.Message);
				}
				// Data
				string objectId = dashboardItem.rDashboard.DetailsObjectId;

				var realmObject = realm?.Find<RDashboardDetailsInspection>(objectId);
				if (realmObject == null) {
					// With no details record, the serial, status and type labels keep their
					// previous values.
					return;
				}
				label_serial_number_value.Text = realmObject.SerienNr;
				// Status 0 and 1 are bold and black with different icons; any other value is shown
				// gray and not bold.
				if (realmObject.Status.Equals(0)) {
					label_title.FontAttributes = FontAttributes.Bold;
					label_title.TextColor = Color.Black;
					image_status.Source = "ic_status_offen";
				} else if (realmObject.Status.Equals(1)) {
					label_title.FontAttributes = FontAttributes.Bold;
					label_title.TextColor = Color.Black;
					image_status.Source = "ic_status_zeitnah_erledigen";
				} else {
					label_title.FontAttributes = FontAttributes.None;
					label_title.TextColor = Color.Gray;
					image_status.Source = "ic_status_erledigen";
				}

				LabelInspectionTypeValue.Text = realmObject.TypeName;
			}
		}
	}
}
