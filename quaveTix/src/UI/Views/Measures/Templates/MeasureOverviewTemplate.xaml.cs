/*
 * A list cell whose layout comes entirely from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace quaveTix.UI.Views.Measures.Templates {
	public partial class MeasureOverviewTemplate : ViewCell {

		public MeasureOverviewTemplate () {
			// Loads the XAML-defined content.
			InitializeComponent ();

		}
	}

}
