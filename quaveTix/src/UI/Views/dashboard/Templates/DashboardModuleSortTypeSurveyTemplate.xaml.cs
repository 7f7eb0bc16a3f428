/*
 * Shows one survey assignment as a dashboard list cell. Each time its binding context changes, it
 * rebuilds the context menu from the dashboard item, then uses the dashboard record's details id
 * to find the survey assignment in the Realm database. It then fills the id, anonymity and
 * date-range labels from that assignment. The Realm handle is fetched once in the constructor and
 * reused on every rebinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Models.survey;
using LocalizationPortableLib;

namespace quaveTix.UI.Views.dashboard.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardModuleSortTypeSurveyTemplate : ViewCell
    {
        readonly Realm realm;

		public DashboardModuleSortTypeSurveyTemplate()
		{
			InitializeComponent();
			if (this.realm == null)
			{
				this.realm = Core.DBManager.GetInstance();
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			object bc = BindingContext;

			DashboardViewModel.DashboardItem dashboardItem = bc as DashboardViewModel.DashboardItem;
			if (dashboardItem == null) return;

			if (ContextActions != null && ContextActions.Any())
			{
				// Without this, rebinding the same cell would append a second copy of each menu
				// item.
				ContextActions.Clear();
			}

			if (dashboardItem.HasContextActions)
			{
				foreach (var entry in dashboardItem.ContextActions)
				{
					MenuItem mi = new MenuItem()
					{
						Text = entry.Key,
						IsDestructive = entry.Value
					};
					mi.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
					mi.Clicked += (object sender, EventArgs e) =>
					{
						MenuItem senderMenu = (MenuItem)sender;

						Device.BeginInvokeOnMainThread(() =>
						{
							// Validity is checked again at click time, because the record may have
							// been invalidated after the cell was bound.
							if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid)
							{
								var type = dashboardItem.rDashboard.Type;
								var item = senderMenu.Text;
								// The handler receives the dashboard type as the key and the
								// clicked menu text as the value.
								KeyValuePair<string, string> selectedActions = new KeyValuePair<string, string>(type, item);
								dashboardItem.OnContextActionClicked(selectedActions);
							}
						});
					};
					ContextActions?.Add(mi);
				}
			}

            // If the record or the assignment is missing, the labels keep whatever text they
            // already had.
            if (dashboardItem.rDashboard == null || !dashboardItem.rDashboard.IsValid) return;
			RSurveyAssignment surveyAssignment = realm?.Find<RSurveyAssignment>(dashboardItem.rDashboard.DetailsObjectId);

            if (surveyAssignment == null) return;

            label_id_value.Text = surveyAssignment.id.ToString();
			label_is_anonymous.Text = Localize.GetString("survey_dashboard_anonymous_label");
			label_is_anonymous_value.Text = surveyAssignment.anonymous ? Localize.GetString("Yes") : Localize.GetString("No");

			try
            {
                // If either date fails to parse, the whole range is blanked instead of showing
                // only one half.
                String startDate = quaveTix.Helper.DateFormatter.Format(DateTime.Parse(surveyAssignment.start));
                String endDate = quaveTix.Helper.DateFormatter.Format(DateTime.Parse(surveyAssignment.end));
                label_date.Text = startDate + " - " + endDate;
            }
            catch (FormatException)
            {
                label_date.Text = "";
            }
		}
	}
}
