/*
 * Xamarin.Forms web view that holds a bindable Uri string and callback delegates; setting Uri in
 * code stores it and then reports it through UpdateUri.
 */
using Xamarin.Forms;

namespace quaveTix.UI
{
	public class CustomWebView : WebView
	{
		public System.Action<string> UpdateUri;
		public System.Action<string> ErrorOccured;
		public System.Action StartedLoading;
		public System.Action FinishedLoading;
		public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView), default(string), BindingMode.OneWay);
		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set
			{
				SetValue(UriProperty, value);
				// Passes the value read back through the getter; a binding writes through SetValue
				// and skips this call, and nothing fires after Cleanup.
				UpdateUri?.Invoke(Uri);
			}
		}

		public void Cleanup()
		{
			UpdateUri = null;
		}
	}
}
