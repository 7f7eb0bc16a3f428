/*
 * Pairs a ZXing scan result with whether the user left without scanning.
 */
using Xamarin.Forms;
using ZXing;

namespace quaveTix.Manager {
	public class QRCodeScanResult {
		public Result Result { get; set; }
		public bool WasCanceledByUser { get; set; }
	}
}
