/*
 * Declares a data template for the adhoc overview, whose content comes from its compiled XAML at
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey.Overview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhocOverviewTemplate : DataTemplate
    {
        public AdhocOverviewTemplate()
        {
            InitializeComponent();
        }
    }
}
