/*
 * A content view that adds itself to the parent layout passed to its constructor and starts
 * hidden. Show sets a happy or unhappy image and a text, makes both the parent and the view
 * visible and able to take input, and stores a callback for the view's button. Hide reverses the
 * visibility and input settings on both.
 */
using quaveTix.UI.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SammyInfoView : ContentView
	{
		private readonly SammyInfoViewModel viewModel;
		private readonly Layout<View> parent;
		private Func<Task> onBtnTapped;

		public SammyInfoView(Layout<View> parent)
		{
			InitializeComponent();

			viewModel = new SammyInfoViewModel(Color.Black);
			this.BindingContext = viewModel;

			this.parent = parent;

			// Hiding before the view is added means the view and its parent start invisible and
			// ignore touches.
			Hide();

			this.parent.Children.Add(this);
		}

		public SammyInfoView(Layout<View> parent, Color textColor)
		{
			InitializeComponent();

			viewModel = new SammyInfoViewModel(textColor);
			BindingContext = viewModel;

			this.parent = parent;

			Hide();

			this.parent.Children.Add(this);
		}

		public void Show(string text, bool showHappySammy, Func<Task> btnTapped)
		{
			viewModel.SammyImage = showHappySammy ? "sammy_happy" : "sammy_unhappy";
			viewModel.DescriptionText = text;

			parent.IsVisible = true;
			IsVisible = true;

			InputTransparent = false;
			parent.InputTransparent = false;

			// Each Show replaces the earlier callback. If the button is pressed before any Show,
			// nothing happens.
			onBtnTapped = btnTapped;
		}

		public void Hide()
		{
			parent.IsVisible = false;
			parent.InputTransparent = true;

			IsVisible = false;
			InputTransparent = true;
		}

		void ButtonClicked(object sender, EventArgs e)
		{
			onBtnTapped?.Invoke();
		}
	}
}
