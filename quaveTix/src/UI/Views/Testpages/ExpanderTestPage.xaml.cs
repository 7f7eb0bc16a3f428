/*
 * A Xamarin.Forms page whose constructor builds its XAML layout and then binds it to a nested view
 * model. The view model fills two lists once with fixed sample data: three strings and four menu
 * entries, each with an image name, a display name, a height and its own sub-item strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Testpages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpanderTestPage : ContentPage
    {
        /// <summary>
        /// Plain data holder with no change notification. In the sample data ListHeight follows the
        /// sub-item count: 100 for two items, then 30 more for each extra item (130 for three, 160
        /// for four). Nothing here recomputes it when ModuleSubItems changes.
        /// </summary>
        public class MenuItem
        {
            public string ImgSource { get; set; }
            public string Name { get; set; }
            public double ListHeight { get; set; }

            /// <summary>
            /// An ObservableCollection lets a bound list update when items are added or removed,
            /// but ListHeight does not follow those changes.
            /// </summary>
            public ObservableCollection<string> ModuleSubItems { get; set; }
        }

        /// <summary>
        /// The properties have no change notification, so assigning a new list after binding will
        /// not refresh the view. Change the contents before the context is set.
        /// </summary>
        public class ExpanderTestPageViewModel
        {
            public ExpanderTestPageViewModel()
            {
                StackLayoutSource = new List<string>() {"one", "two", "three"};
                MenuItems = new List<MenuItem>
                {
                    new MenuItem
                    {
                        ImgSource = "ic_modul_umfrage", Name = "Umfrage", ListHeight = 100,
                        ModuleSubItems = new ObservableCollection<string>() {"Umfrageübersicht", "Ad-hoc Umfragen"}
                    },
                    new MenuItem
                    {
                        ImgSource = "ic_sam_menue", Name = "Training", ListHeight = 100,
                        ModuleSubItems = new ObservableCollection<string>() {"Unterweisungsübersicht", "Doukemente"}
                    },
                    new MenuItem
                    {
                        ImgSource = "ic_modul_verbandbuch", Name = "Verbandbuch", ListHeight = 130,
                        ModuleSubItems =
                            new ObservableCollection<string>() {"Verbandbuch1", "Verbandbuch2", "Verbandbuch3"}
                    },
                    new MenuItem
                    {
                        ImgSource = "ic_modul_ideenm", Name = "Ideas", ListHeight = 160,
                        ModuleSubItems = new ObservableCollection<string>()
                            {"Ideen 1", "Ideen 2", "Ideen 3", "Ideen 4"}
                    }
                };
            }

            public IList<string> StackLayoutSource { get; set; }
            public IList<MenuItem> MenuItems { get; set; }
        }


        public ExpanderTestPage()
        {
            InitializeComponent();
            // InitializeComponent creates the XAML elements first, so this context then reaches
            // them and their bindings resolve against the view model.
            BindingContext = new ExpanderTestPageViewModel();
        }

        void Button_OnClicked(object sender, EventArgs e)
        {
        }
    }
}
