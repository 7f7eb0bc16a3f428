/*
 * A list cell whose whole layout comes from its XAML, loaded in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace quaveTix.UI
{
	public partial class EmptyDataTemplate : ViewCell
	{
		public EmptyDataTemplate()
		{
			InitializeComponent();
		}
	}
}
