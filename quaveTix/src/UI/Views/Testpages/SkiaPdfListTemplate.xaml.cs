/*
 * A data template whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Testpages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkiaPdfListTemplate : DataTemplate
    {
        public SkiaPdfListTemplate()
        {
            // Loads the compiled XAML markup into this template when it is constructed.
            InitializeComponent();
        }
    }
}
