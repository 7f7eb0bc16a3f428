namespace quaveTix.Interfaces.Beacon
{
    /// <summary>
    /// Interface IBeaconObserver.
    /// </summary>
    public interface IBeaconObserver
    {
        /// <summary>
        /// Updates the beacon scan result.
        /// </summary>
        /// <param name="success">If set to <c>true</c> the scan succeeded.</param>
        /// <param name="value">Value.</param>
        void UpdateBeaconScanResult(bool success, object value);

        /// <summary>
        /// Updates the beacon region state.
        /// </summary>
        /// <param name="enteredRegion">If set to <c>true</c> the region was entered.</param>
        /// <param name="identifier">Identifier.</param>
        void UpdateBeaconRegionState(bool enteredRegion, string identifier);
    }
}
