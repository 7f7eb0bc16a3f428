/*
 * ViewCell code-behind whose constructor only loads the companion XAML layout through
 * InitializeComponent.
 */
using Xamarin.Forms;
namespace quaveTix.UI.Views.IncidentManagement.Templates{
public partial class IncidentManagementInjuryTypeViewCellGroupHeaderTemplate : ViewCell{public IncidentManagementInjuryTypeViewCellGroupHeaderTemplate(){
InitializeComponent();}
}
}
