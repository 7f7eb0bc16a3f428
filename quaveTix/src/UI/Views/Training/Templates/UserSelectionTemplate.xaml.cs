/*
 * Code-behind for a DataTemplate whose layout is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace quaveTix.UI.Views.Training.Templates
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class UserSelectionTemplate : global::Xamarin.Forms.DataTemplate
    {
        public UserSelectionTemplate()
        {
            // Loads the template content declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
