/*
 * Defines a reusable data template whose layout comes from compiled XAML, applied in its
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CommonTemplates
    {
    [XamlCompilation (XamlCompilationOptions.Compile)]
	 public partial class UserSelectionTemplate : DataTemplate
		{
        public UserSelectionTemplate()
            {
            // Loads the paired XAML markup into this template instance.
            InitializeComponent ();
            }
        }
    }
