/*
 * Holds the readings of one beacon seen in a scan, with format-ready label properties for binding.
 * Only LinkWithLabel and IsLinked raise PropertyChanged when set; the other properties are plain
 * auto-properties or computed getters that send no notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace quaveTix.Core
{
    public class SamBeacon : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when none is passed, though both setters
        /// below pass it explicitly.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Uuid { get; set; }
        public uint Major { get; set; }
        public uint Minor { get; set; }
        public double Accuracy { get; set; }
        public int Rssi { get; set; }
        public string Proximity { get; set; }
        public int TxPower { get; set; }
        public string BluetoothAddress { get; set; }

        /// <summary>
        /// Example: TxPower -59 gives "-59 dBm".
        /// </summary>
        public string TxLabel { get => string.Format("{0} dBm", TxPower); }

        public string Manufacturer { get; set; }

        /// <summary>
        /// Null, empty or whitespace-only Manufacturer falls back to a fixed text.
        /// </summary>
        public string ManufacturerLabel { get
            {
                if (!string.IsNullOrWhiteSpace(Manufacturer))
                {
                    return Manufacturer;
                } return "Unknown manufacturer";
            } }

        /// <summary>
        /// "0.##" keeps at most two decimals: 1.456 gives "1.46 m", 2.0 gives "2 m", with the
        /// current culture's decimal separator.
        /// </summary>
        public string AccuracyLabel { get => string.Format("{0:0.##} m", Accuracy); }

        public string RssiLabel { get => string.Format("{0} dBm", Rssi); }

        private string linkWithLabel;

        public string LinkWithLabel
        {
            get { return this.linkWithLabel; }
            set
            {
                this.linkWithLabel = value;
                this.OnPropertyChanged("LinkWithLabel");
            }
        }

        private bool isLinked;

        public bool IsLinked
        {
            get { return this.isLinked; }
            set
            {
                this.isLinked = value;
                this.OnPropertyChanged("IsLinked");
            }
        }
    }
}
