/*
 * Renders a dashboard entry for a survey assignment as a list cell. Each time the binding context
 * changes, it rebuilds the cell's context menu from the item's action map and fills the labels
 * from the survey record found in the Realm database. Menu taps are run on the main thread and
 * passed to the item as a pair of the dashboard type and the tapped text. If the item, its
 * dashboard record or the survey is missing or invalid, the labels are left as they were.
 */
using System;
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.survey;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.dashboard.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardDateSortTypeSurveyTemplate : ViewCell
    {
        /// <summary>
        /// Set once in the constructor and used later to look up the survey record on each rebind.
        /// </summary>
        private readonly Realm realm;

        public DashboardDateSortTypeSurveyTemplate()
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
            var dashboardItem = BindingContext as DashboardViewModel.DashboardItem;
            if (dashboardItem == null) return;

            // The binding context can change more than once, so old menu items are cleared first
            // to keep them from piling up.
            if (ContextActions != null && ContextActions.Any())
            {
                ContextActions.Clear();
            }

            if (dashboardItem.HasContextActions)
            {
                foreach (var actionItem in dashboardItem.ContextActions)
                {
                    // The key is the shown menu text and the value marks the action as
                    // destructive.
                    var menuItem = new MenuItem
                    {
                        Text = actionItem.Key,
                        IsDestructive = actionItem.Value
                    };
                    menuItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                    menuItem.Clicked += (sender, e) =>
                    {
                        var mi = (MenuItem) sender;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The record may have been invalidated between the tap and this queued
                            // call, so it is checked again here.
                            if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid)
                            {
                                var value = new
                                    System.Collections.Generic.KeyValuePair<string, string>(dashboardItem.rDashboard.Type, mi.Text);
                                dashboardItem.OnContextActionClicked(value);
                            }
                        });
                    };
                    ContextActions?.Add(menuItem);
                }
            }


            if (dashboardItem.rDashboard == null) return;
            if (!dashboardItem.rDashboard.IsValid) return;

            // Find returns null when no survey has this primary key, which ends the update.
            var survey = realm?.Find<RSurveyAssignment>(dashboardItem.rDashboard.DetailsObjectId);
            if (survey == null) return;

            label_id_value.Text = survey.id.ToString();
            label_is_anonymous.Text = Localize.GetString("survey_dashboard_anonymous_label");
            label_is_anonymous_value.Text = survey.anonymous ? Localize.GetString("Yes") : Localize.GetString("No");

            // Both dates must parse, giving "start - end".
            try
            {
                var start = DateFormatter.Format(DateTime.Parse(survey.start));
                var end = DateFormatter.Format(DateTime.Parse(survey.end));
                label_date.Text = start + " - " + end;
            }
            catch (FormatException)
            {
                // If either date fails to parse, the whole range is blanked.
                label_date.Text = "";
            }
        }
    }
}
