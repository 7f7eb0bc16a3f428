/*
 * A list cell that rebuilds its context menu from the bound dashboard item whenever the binding
 * context changes. Each menu entry comes from one key/value pair of the item's actions: the key is
 * the text and the value marks it destructive. A click passes the item's type and the clicked text
 * back to that item.
 */
using System;
using System.Linq;
using System.CodeDom.Compiler;
using System.Collections.Generic;

using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace quaveTix.UI.Views.dashboard.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardModuleTemplate: ViewCell
    {
        public DashboardModuleTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type yields null, so the cell only clears its old menu.
            var item = BindingContext as DashboardViewModel.DashboardItem;

            // Without this, entries from an earlier binding context would pile up.
            if (ContextActions != null && ContextActions.Any())
            {
                ContextActions.Clear();
            }

            if (item != null && item.HasContextActions)
            {
                foreach (var contextAction in item.ContextActions)
                {
                    var action = new MenuItem
                    {
                        Text = contextAction.Key,
                        IsDestructive = contextAction.Value
                    };

                    action.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    action.Clicked += (sender, e) =>
                    {
                        var mi = (MenuItem)sender;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A deleted or invalidated Realm object throws when read, so the click
                            // is dropped in that case.
                            if (item.rDashboard != null && item.rDashboard.IsValid)
                            {
                                var menuItem = new KeyValuePair<string, string>(item.rDashboard.Type, mi.Text);
                                item.OnContextActionClicked(menuItem);
                            }
                        });
                    };

                    ContextActions?.Add(action);
                }
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
