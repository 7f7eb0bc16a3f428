using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// List cell of an inspection object category: name, id and, for a category with
    /// sub-categories, the button that opens them (RInspectionCategory.OnSubCategoriesTapped).
    /// </summary>
    public partial class InspectionObjectCategoryTemplate : ViewCell
    {
        public InspectionObjectCategoryTemplate()
        {
            InitializeComponent();
        }
    }
}
