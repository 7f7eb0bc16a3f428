using Xamarin.Forms;

/// <summary>
/// This is used when a Grid inside a ContentPage (not a scrollview) masks buttons behind the keyboard.
/// </summary>
namespace quaveTix.UI.Views.CustomViews
{
    /// <summary>
    /// Adds nothing to Grid; its type alone marks the grids that hide buttons behind the keyboard.
    /// </summary>
    public class KeyboardFixGrid : Grid
    {
        public KeyboardFixGrid() { }
    }
}
