/*
 * Builds this list cell's context menu from the bound dashboard item each time its binding context
 * changes. Each entry's key becomes the menu text and its value the destructive flag. A click
 * posts work to the main thread that, if the item's rDashboard is valid, passes the dashboard type
 * and clicked text to the item's handler.
 */
using System.Linq;
using Xamarin.Forms;

namespace quaveTix.UI.Views.dashboard.Templates
{
    public partial class DashboardDateSortingTemplate : ViewCell
    {
        public DashboardDateSortingTemplate()
        {
            InitializeComponent();
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext;
            // Any other binding context returns before clearing, so the previous actions stay on
            // the cell.
            if (!(viewModel is DashboardViewModel.DashboardItem dashboardItem)) return;
            // Cells are recycled, so the previous item's actions are removed before adding new
            // ones; otherwise they would accumulate, or stay on an item that has none.
            if (ContextActions != null && ContextActions.Any()) ContextActions.Clear();
            if (!dashboardItem.HasContextActions) return;
            

            foreach (var title in dashboardItem.ContextActions)
            {
                var item = new MenuItem {Text = title.Key, IsDestructive = title.Value};
                // The "." path binds CommandParameter to the whole binding context, which is what
                // the click log prints.
                item.SetBinding(MenuItem.CommandParameterProperty, ".");
                item.Clicked += (sender, e) =>
                {
                    var mi = (MenuItem) sender;

                    Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid)
                            {
                                var pair = new System.Collections.Generic.KeyValuePair<string, string>(
                                    dashboardItem.rDashboard.Type,
                                    mi.Text
                                );
                                dashboardItem.OnContextActionClicked(pair);
                            }
                        }
                    );
                    // Runs right away, before the posted callback, and whether or not rDashboard
                    // is valid.
                    Helper.Logger.WriteLine("More Context Action clicked: " + mi.CommandParameter);
                };
                ContextActions?.Add(item);
            }
        }
    }
}
