using Xamarin.Forms;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IToolbarItemBadgeHelper.
    /// </summary>
    public interface IToolbarItemBadgeHelper
    {
        /// <summary>
        /// Sets the badge text.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="item">Item.</param>
        /// <param name="value">Value.</param>
        /// <param name="backgroundColor">Background color.</param>
        /// <param name="textColor">Text color.</param>
        void SetBadgeText(Page page, ToolbarItem item, string value, Color backgroundColor,
            Color textColor);
    }
}
