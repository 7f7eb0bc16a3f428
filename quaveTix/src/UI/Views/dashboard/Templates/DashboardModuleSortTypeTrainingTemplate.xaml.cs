/*
 * Fills a list cell for a dashboard item. Each time its binding context changes, it rebuilds the
 * context menu from the item's actions, then looks up the linked instruction record in the local
 * Realm database to show the date range and status. Menu clicks report the item's dashboard type
 * and the chosen entry text back to the item on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Training;
using Xamarin.Forms;

namespace quaveTix.UI.Views.dashboard.Templates
{
	public partial class DashboardModuleSortTypeTrainingTemplate : ViewCell
	{
		private static readonly String TAG = "DashboardModuleSortTypeTrainingTemplate";
		private readonly Realm realm;

		public DashboardModuleSortTypeTrainingTemplate() {
			InitializeComponent();

			if (realm == null) {
				// Each cell gets its own handle from DBManager; if it is null, the instruction
				// lookup below yields null and the cell skips its date and status.
				realm = DBManager.GetInstance();
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var item = BindingContext;

			if (item is DashboardViewModel.DashboardItem theItem)
			{
				// context menu
				// Clearing first keeps a recycled cell from keeping the previous item's menu
				// entries next to the new ones.
				if (ContextActions != null && ContextActions.Any())
					this.ContextActions.Clear();

				if (theItem.HasContextActions)
				{
					foreach (var ctMenuItem in theItem.ContextActions)
					{
						MenuItem menuItem = new MenuItem()
						{
							Text = ctMenuItem.Key,
							IsDestructive = ctMenuItem.Value
						};

						// The parameter is bound to the cell's binding context, which is the
						// dashboard item itself.
						menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

						menuItem.Clicked += (sender, e) =>
						{
							MenuItem mi = (MenuItem)sender;

							Device.BeginInvokeOnMainThread(() =>
							{
								// The Realm object is checked again at click time because it may
								// have been deleted or invalidated after the menu was built.
								if (theItem.rDashboard != null && theItem.rDashboard.IsValid)
								{
									var moduleId = theItem.rDashboard.Type;
									var ctMenuAction = mi.Text;

									// The key is the dashboard type and the value is the clicked
									// entry's text.
									var kvp = new KeyValuePair<string, string>(moduleId, ctMenuAction);
									theItem.OnContextActionClicked(kvp);
								}
							});
						};

						ContextActions?.Add(menuItem);
					}
				}

				if ((theItem.rDashboard != null) && theItem.rDashboard.IsValid)
				{
					var id = theItem.rDashboard.DetailsObjectId;
					var instruction = realm?.Find<RInstruction>(id);

					// Without a record the cell returns early, so a recycled cell keeps the
					// previous item's date and status.
					if (instruction == null)
						return;

					// Date from-to
					try
					{
						// If either date fails to parse, the label keeps its previous text.
						var start_date_string = DateFormatter.Format(DateTime.Parse(instruction.utStart));
						var end_date_string = DateFormatter.Format(DateTime.Parse(instruction.utEnd));

						label_date.Text = $"{start_date_string} - {end_date_string}";

					}
					catch (FormatException)
					{

					}

					// "open" and "soon" show a bold black title; "abort" and any other status show
					// a plain gray title, each with its own icon.
					if (instruction.utSpecialStatus.Equals("open"))
					{
						label_title.FontAttributes = FontAttributes.Bold;
						label_title.TextColor = Color.Black;
						image_status.Source = "ic_status_start.png";
					}
					else if (instruction.utSpecialStatus.Equals("soon"))
					{
						label_title.FontAttributes = FontAttributes.Bold;
						label_title.TextColor = Color.Black;
						image_status.Source = "ic_status_zeitnah_erledigen.png";
					}
					else if (instruction.utSpecialStatus.Equals("abort"))
					{
						label_title.FontAttributes = FontAttributes.None;
						label_title.TextColor = Color.Gray;
						image_status.Source = "ic_status_abgebrochen.png";
					}
					else {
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
