/*
 * Builds a compiled-XAML menu view whose bindings resolve against a view model holding the
 * caller's comment and attachment callbacks.
 */
using System;
using System.Threading.Tasks;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace quaveTix.UI.Views.Training.v2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionMenuContentView : ContentView
    {
        public const string CLASS_ID = "instructionMenu";

        private readonly EditorOverlayContentView editorOverlayContentView;
        public InstructionMenuContentViewViewModel ViewModel { get; }
        
        public InstructionMenuContentView(Func<Task> commentTapped, Func<Task> attachmentsTapped)
        {
            // Builds the XAML-declared children first, so the BindingContext set below has
            // elements to bind.
            InitializeComponent();
            ClassId = CLASS_ID;
            // Both callbacks pass to the view model unchanged, and are not invoked here.
            ViewModel = new InstructionMenuContentViewViewModel(commentTapped, attachmentsTapped);
            // Setting the context after the view model exists gives bindings a non-null source.
            BindingContext = ViewModel;
            this.editorOverlayContentView = new EditorOverlayContentView();
        }
    }
}
