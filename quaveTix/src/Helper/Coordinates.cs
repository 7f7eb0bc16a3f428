/*
 * Models a latitude/longitude pair and measures the great-circle distance between two pairs using
 * the spherical law of cosines. DistanceTo works in degrees and turns the central angle into
 * statute miles. It then scales the result into the requested UnitOfLength and rounds to two
 * decimals; the one-argument overload defaults to kilometers.
 */
using System;

namespace quaveTix.Helper
{
    public class Coordinates
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public Coordinates(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    public static class CoordinatesDistanceExtension
    {
        public static double DistanceTo(this Coordinates baseCoordinates, Coordinates targetCoordinates)
        {
            return DistanceTo(baseCoordinates, targetCoordinates, UnitOfLength.Kilometers);
        }

        /// <summary>
        /// Inputs are in degrees. Example: two points on the equator one degree of longitude apart
        /// give a 1° angle, 60 × 1.1515 = 69.09 miles, and ×1.609344 = 111.19 km.
        /// </summary>
        public static double DistanceTo(this Coordinates baseCoordinates, Coordinates targetCoordinates, UnitOfLength unitOfLength)
        {
            var baseRad = Math.PI * baseCoordinates.Latitude / 180;
            var targetRad = Math.PI * targetCoordinates.Latitude / 180;
            var theta = baseCoordinates.Longitude - targetCoordinates.Longitude;
            var thetaRad = Math.PI * theta / 180;
           
            double dist = Math.Sin(baseRad) * Math.Sin(targetRad) + Math.Cos(baseRad) * Math.Cos(targetRad) * Math.Cos(thetaRad);
            // Rounding can push the cosine slightly past ±1, where Acos returns NaN. Clamping
            // keeps identical points at 0 and antipodal points at π.
            dist = Math.Acos(Math.Max(-1, Math.Min(1, dist)));
           
            dist = dist * 180 / Math.PI;
            // Uses 60 nautical miles per degree of arc and 1.1515 statute miles per nautical mile.
            dist = dist * 60 * 1.1515;
           
            dist = unitOfLength.ConvertFromMiles(dist);
           
            return Math.Round(dist, 2);
        }
    }

    public class UnitOfLength
    {
        public static UnitOfLength Meters = new UnitOfLength(1609.344);
        public static UnitOfLength Kilometers = new UnitOfLength(1.609344);
        public static UnitOfLength NauticalMiles = new UnitOfLength(0.8684);
        public static UnitOfLength Miles = new UnitOfLength(1);

        private readonly double _fromMilesFactor;

        /// <summary>
        /// The constructor is private, so the four static instances are the only units. Each stores
        /// the factor that turns statute miles into that unit.
        /// </summary>
        private UnitOfLength(double fromMilesFactor)
        {
            _fromMilesFactor = fromMilesFactor;
        }

        public double ConvertFromMiles(double input)
        {
            return input * _fromMilesFactor;
        }
    }
}
