/*
 * A list cell whose only content is a red label showing a fixed template-selector error message.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CommunicationCenter.Templates
{
	public class CommunicationCenterEmptyTemplate : ViewCell
	{
		public CommunicationCenterEmptyTemplate ()
		{
			// Filling and expanding both ways lets the centered text sit in the middle of the
			// whole cell.
			View = new Label {
				Text = "DataTemplateSelector error!",
				TextColor = Color.Red,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
		}
	}
}
