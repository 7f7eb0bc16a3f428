/*
 * Code-behind for a data template whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupTopicTemplate : DataTemplate
    {
        public GroupTopicTemplate()
        {
            // Loads the XAML-defined content; without this call the template stays empty.
            InitializeComponent();
        }
    }
}
