/*
 * Contract for a beacon scanner. Observers are attached and detached, scan outcomes are reported
 * as found beacons, none found or an error message, and further calls fetch beacons and resume or
 * stop tracking.
 */
using System.Collections.Generic;
using quaveTix.Core;

namespace quaveTix.Interfaces.Beacon
{
    public interface IBeaconLocator
    {
        void Attach(IBeaconObserver observer);

        void Detach(IBeaconObserver observer);

        void FoundBeacons(IList<SamBeacon> scannedBeacons);

        void NoBeaconsFound();

        void ErrorOccured(string msg);

        void GetAvailableBeacons();

        void ResumeTracking();

        void StopTracking();

        /// <summary>
        /// Has an empty default body, so an implementer may omit SetRegion; without an override,
        /// the call does nothing.
        /// </summary>
        public void SetRegion(string region) { }
    }
}
