/*
 * Builds one AltBeacon BeaconParser for each of five advertisement formats, each set up from one
 * of the layout constants below. Every call returns a new list of new parser objects.
 */
using System.Collections.Generic;
using AltBeaconOrg.BoundBeacon;

namespace quaveTix.Droid.Helper
{
    public static class BeaconLayoutDefinition
    {
        /// <summary>
        /// https://github.com/AltBeacon/android-beacon-library/blob/master/support-v7-appcompat-3/src/main/java/org/altbeacon/beacon/BeaconParser.java
        /// http://stackoverflow.com/questions/19582101/altbeacon-eddystone-format-sniffing-url-namespace-and-instance
        /// </summary>
        public static IEnumerable<BeaconParser> GetBeaconParsers()
        {
            // Each format gets its own parser because SetBeaconLayout configures a parser with a
            // single layout; all five are set up the same way.
            var beaconParser = new BeaconParser();
            beaconParser.SetBeaconLayout(IBEACON_LAYOUT);

            var altBeaconParser = new BeaconParser();
            altBeaconParser.SetBeaconLayout(ALTBEACON_LAYOUT);

            var eddystoneTlmParser = new BeaconParser();
            eddystoneTlmParser.SetBeaconLayout(EDDYSTONE_TLM_LAYOUT);

            var eddystoneUidParser = new BeaconParser();
            eddystoneUidParser.SetBeaconLayout(EDDYSTONE_UID_LAYOUT);

            var eddystoneUrlParser = new BeaconParser();
            eddystoneUrlParser.SetBeaconLayout(EDDYSTONE_URL_LAYOUT);

            // The list order is iBeacon, AltBeacon, Eddystone TLM, Eddystone UID, Eddystone URL.
            // Adding a format means a new constant, a new parser and a new entry in this list.
            var beaconParsers = new List<BeaconParser>
            {
                beaconParser,
                altBeaconParser,
                eddystoneTlmParser,
                eddystoneUidParser,
                eddystoneUrlParser
            };
            return beaconParsers;
        }

        /// <summary>
        /// These strings use the BeaconParser layout syntax. The three Eddystone layouts share one
        /// service prefix and differ in their match field, while the first two layouts have the
        /// same field positions and differ only in their match value.
        /// </summary>
        private const string IBEACON_LAYOUT = "m:2-3=0215,i:4-19,i:20-21,i:22-23,p:24-24";
        private const string ALTBEACON_LAYOUT = "m:2-3=beac,i:4-19,i:20-21,i:22-23,p:24-24,d:25-25";
        private const string EDDYSTONE_TLM_LAYOUT = "x,s:0-1=feaa,m:2-2=20,d:3-3,d:4-5,d:6-7,d:8-11,d:12-15";
        private const string EDDYSTONE_UID_LAYOUT = "s:0-1=feaa,m:2-2=00,p:3-3:-41,i:4-13,i:14-19";
        private const string EDDYSTONE_URL_LAYOUT = "s:0-1=feaa,m:2-2=10,p:3-3:-41,i:4-20v";
    }
}
