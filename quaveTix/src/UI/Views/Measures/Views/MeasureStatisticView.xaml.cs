/*
 * Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Measures.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasureStatisticView : ContentView
    {
        public MeasureStatisticView()
        {
            // Builds the XAML-defined layout, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
