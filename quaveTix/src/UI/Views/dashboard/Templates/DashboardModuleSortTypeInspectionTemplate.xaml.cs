/*
 * Fills a list cell for an inspection dashboard entry from the Realm database. The constructor
 * sets the fixed caption texts and takes a Realm instance. Each time the binding context changes
 * to a DashboardViewModel.DashboardItem, the cell rebuilds its context menu, formats the entry's
 * date and looks up the linked inspection details by id. Those details set the serial number, type
 * name and a status icon with matching title styling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.dashboard.Templates
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DashboardModuleSortTypeInspectionTemplate : ViewCell
	{
		private readonly Realm realm;

		public DashboardModuleSortTypeInspectionTemplate ()
		{
			InitializeComponent ();

			label_serial_number.Text = LabelManager.Instance.GetLabel<RInspectionLabels> ("ilbMainInventorySerial", false);
			LabelInspectionType.Text = LocalizationPortableLib.Localize.GetString ("dashboard_item_inspection_type_label");

			if (realm == null) {
				realm = DBManager.GetInstance ();
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged ();

			var bc = BindingContext;

			if (bc is DashboardViewModel.DashboardItem) {
				// Old menu items are removed first, because every binding change adds a fresh set
				// and they would otherwise pile up.
				if (ContextActions != null && ContextActions.Any ()){
					ContextActions?.Clear ();
				}

				if (((DashboardViewModel.DashboardItem)BindingContext).HasContextActions) {
					foreach (var item in ((DashboardViewModel.DashboardItem)BindingContext).ContextActions) {
						// Each entry's key becomes the menu text and its value marks the item as
						// destructive.
						var menuItem = new MenuItem { 
							Text = item.Key , 
							IsDestructive = item.Value 
						};
						menuItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));
						// The handler uses the item captured at binding time, and it forwards the
						// click only while that item's Realm record is still valid.
						menuItem.Clicked += (sender, e) => {
							var mi = (MenuItem)sender;
							Device.BeginInvokeOnMainThread (() => {
								var dashboardItem = ((DashboardViewModel.DashboardItem)bc);
								if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid) {
									((DashboardViewModel.DashboardItem)bc).OnContextActionClicked (new KeyValuePair<string, string> (dashboardItem.rDashboard.Type, mi.Text));
								}
							});
						};
						ContextActions?.Add (menuItem);
					}
				}

				if (((DashboardViewModel.DashboardItem)BindingContext).rDashboard != null && ((DashboardViewModel.DashboardItem)BindingContext).rDashboard.IsValid) {
					try {
						// An unparsable date is only logged, so the date label keeps its earlier
						// text.
						label_date.Text = quaveTix.Helper.DateFormatter.Format (DateTime.Parse ((((DashboardViewModel.DashboardItem)BindingContext).rDashboard.Date)));
					} catch (FormatException e) {
						quaveTix.UI.Helper.Logger.WriteLine (e.Message);
					}

					string detailsId = ((DashboardViewModel.DashboardItem)BindingContext).rDashboard.DetailsObjectId;
					RDashboardDetailsInspection rDetails = realm?.Find<RDashboardDetailsInspection> (detailsId);

					if (rDetails == null) {
						// Without a details record, the serial, status and type fields keep
						// whatever they showed before.
						return;
					}

					label_serial_number_value.Text = rDetails.SerienNr;

					// Status 0 and 1 show a bold black title with their own icons, and any other
					// value shows a plain gray title.
					if (rDetails.Status.Equals (0)) {
						label_title.FontAttributes = FontAttributes.Bold;
						label_title.TextColor = Color.Black;
						image_status.Source = "ic_status_offen";
					} else if (rDetails.Status.Equals (1)) {
						label_title.FontAttributes = FontAttributes.Bold;
						label_title.TextColor = Color.Black;
						image_status.Source = "ic_status_zeitnah_erledigen";
					} else {
						label_title.FontAttributes = FontAttributes.None;
						label_title.TextColor = Color.Gray;
						image_status.Source = "ic_status_erledigen";
					}

					LabelInspectionTypeValue.Text = rDetails.TypeName;

				}
			}
		}
	}
}
