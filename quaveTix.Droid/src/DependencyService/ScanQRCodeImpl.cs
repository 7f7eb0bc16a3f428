/*
 * Runs the ZXing scanner over the current MainActivity with a custom overlay. The overlay's labels
 * are localized and its button toggles the torch. The method awaits the scan and wraps the result,
 * and returns null when the current activity is not a MainActivity.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Media;
using Android.Views;
using Android.Widget;
using LocalizationPortableLib;
using Plugin.CurrentActivity;
using quaveTix.Interfaces;
using quaveTix.Manager;
using ZXing;
using ZXing.Mobile;

namespace quaveTix.Droid.DependencyService
{
    public class ScanQRCodeImpl : IScanQRCode
    {
        public async Task<QRCodeScanResult> ScanAsync()
        {
            bool wasCanceledByUser = false;

            //Async method to run zxing library.

            if (!(CrossCurrentActivity.Current.Activity is MainActivity activity))
                return await Task.FromResult<QRCodeScanResult>(null);

            // The scanner is initialized with the application before any MobileBarcodeScanner is
            // created.
            MobileBarcodeScanner.Initialize(activity.Application);

            var scanner = new MobileBarcodeScanner();
            // CustomOverlay is used only while UseCustomOverlay is true.
            scanner.UseCustomOverlay = true;

            var customOverlay =
                activity.LayoutInflater.Inflate(Resource.Layout.layout_custom_scanner_overlay, null);
            var descriptionTop = customOverlay.FindViewById<TextView>(Resource.Id.CustomOverlayDescriptionTop);
            descriptionTop.Text = Localize.GetString("scanner_description_top");
            var descriptionBottom = customOverlay.FindViewById<TextView>(Resource.Id.CustomOverlayDescriptionBottom);
            descriptionBottom.Text = Localize.GetString("scanner_description_bottom");
            var flashButton = customOverlay.FindViewById<Button>(Resource.Id.CustomOverlay_Button_Flash);
            flashButton.Text = Localize.GetString("scanner_flash_button_on");
            // The label is set after ToggleTorch and reads IsTorchOn, so it follows the real torch
            // state and not a local flag.
            flashButton.Click += (sender, e) =>
            {
                scanner.ToggleTorch();
                flashButton.Text = Localize.GetString(scanner.IsTorchOn ? "scanner_flash_button_off" :
                    "scanner_flash_button_on");
            };

            scanner.CustomOverlay = customOverlay;

            // The native scanning option is passed for this scan; the returned result goes into
            // the wrapper unchanged.
            var result = await scanner.Scan(new MobileBarcodeScanningOptions
                {UseNativeScanning = true});

            return new QRCodeScanResult
            {
                Result = result,
                WasCanceledByUser = wasCanceledByUser
            };
        }
    }
}
