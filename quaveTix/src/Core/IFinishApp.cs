namespace quaveTix.Core
{
    /// <summary>
    /// Interface IFinishApp for finishing the mobile App.
    /// </summary>
    public interface IFinishApp
    {
        /// <summary>
        /// Finishes the App.
        /// </summary>
        void FinishApp();
    }
}
