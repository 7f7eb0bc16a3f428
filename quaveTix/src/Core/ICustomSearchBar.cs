using System.Threading.Tasks;

namespace quaveTix.Core
{
    /// <summary>
    /// Interface ICustomSearchBar for a custom searchbar in the checklist ui.
    /// </summary>
    public interface ICustomSearchBar
    {
        /// <summary>
        /// Called, when the enter is pressed on the keyboard.
        /// </summary>
        /// <returns>The keyboard enter clicked.</returns>
        /// <param name="typedText">Typed text.</param>
        Task<bool> OnKeyboardEnterClicked(string typedText);

        /// <summary>
        /// Called, when key is pressed.
        /// </summary>
        /// <returns>The keyboard input.</returns>
        /// <param name="typedText">Typed text.</param>
        Task<bool> OnKeyboardInput(string typedText);

        /// <summary>
        /// Called, when search is cleared.
        /// </summary>
        void OnSearchCanceled();
    }
}
