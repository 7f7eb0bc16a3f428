using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.v2
{
    /// <summary>
    /// Overlay of a running training showing the time left; the page adds and removes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionTimeDetailView : ContentView
    {
        public InstructionTimeDetailViewModel ViewModel { get; }

        public InstructionTimeDetailView()
        {
            InitializeComponent();
            ViewModel = new InstructionTimeDetailViewModel();
            BindingContext = ViewModel;
        }
    }
}
