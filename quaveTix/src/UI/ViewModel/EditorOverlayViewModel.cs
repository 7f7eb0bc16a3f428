/*
 * Supplies an editor overlay's height, read from the screen-size helper on each access, and its
 * localized OK label.
 */
using Xamarin.Forms;
using quaveTix.Interfaces;

namespace quaveTix.UI.ViewModel
{
    public class EditorOverlayViewModel
    {
        public EditorOverlayViewModel()
        {
        }

        public double GridHeight => DependencyService.Get<IScreenSizeHelper>().GetDisplayHeightPx();
        
        public string LabelOk => LocalizationPortableLib.Localize.GetString("Ok");
    }
}
