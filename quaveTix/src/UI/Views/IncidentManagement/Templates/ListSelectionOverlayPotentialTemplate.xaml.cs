/*
 * ViewCell code-behind; its constructor just builds the cell from its paired XAML markup.
 */
using Xamarin.Forms;
namespace quaveTix.UI.Views.IncidentManagement.Templates{
public partial class ListSelectionOverlayPotentialTemplate : ViewCell{public ListSelectionOverlayPotentialTemplate(){
InitializeComponent();}
}
}
