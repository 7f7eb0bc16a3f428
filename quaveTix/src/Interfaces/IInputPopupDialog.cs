using quaveTix.UI.Helper;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IInputPopupDialog.
    /// </summary>
    public interface IInputPopupDialog
    {
        /// <summary>
        /// Shows the popup.
        /// </summary>
        /// <param name="arg">The arguments.</param>
        void ShowPopup(InputPopup arg);
    }
}
