namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IBluetoothHelper.
    /// </summary>
    public interface IBluetoothHelper
    {
        /// <summary>
        /// Checks the bluetooth availability.
        /// </summary>
        /// <returns><c>true</c>, if bluetooth availability was checked, <c>false</c> otherwise.</returns>
        bool CheckBluetoothAvailability();
    }
}
