using System;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IKeyboardHelper.
    /// </summary>
    public interface IKeyboardHelper
    {
        /// <summary>
        /// Hides the keyboard.
        /// </summary>
        void HideKeyboard();

        /// <summary>
        /// Method to check if keyboard is shown.
        /// </summary>
        /// <returns><c>true</c>, if keyboard is shown, <c>false</c> otherwise.</returns>
        bool IsCurrentlyShown();

        /// <summary>
        /// Raised when keyboard is shown.
        /// </summary>
        event EventHandler KeyboardIsShown;
        /// <summary>
        /// Raised when keyboard is hidden.
        /// </summary>
        event EventHandler KeyboardIsHidden;

        /// <summary>
        /// Method to get the size (height) of the keyboard.
        /// </summary>
        /// <returns>The height.</returns>
        float GetHeight();

        /// <summary>
        /// Method to toggle options.
        /// </summary>
        /// <param name="type">0 = hide keyboard after interaction 1 = listen to keyboard is shown 2 = listen to keyboard is hidden</param>
        void SetInputMethodManagerMethod(int type);
    }
}
