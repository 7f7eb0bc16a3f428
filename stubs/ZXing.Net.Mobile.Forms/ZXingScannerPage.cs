// Stand-in for the ZXing.Net.Mobile.Forms package: no registry here serves it. The package shows
// the camera and decodes bar codes; there is no camera here. The page shows only the custom
// overlay the app gives it, and the Android host stand-in delivers a "scanned" code by calling
// RaiseScanResult when the user types `scan <text>`. The decoded result type is ZXing.Result from
// the ZXing.Net package.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), false);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerPage), false);

        public ZXingScannerPage(View customOverlay = null)
        {
            CustomOverlay = customOverlay;
            Content = customOverlay ?? new Grid();
            // Ready from the start, so a result can be delivered even by a host that does not
            // raise Appearing; OnAppearing turns it on again after the app switched it off.
            IsScanning = true;
        }

        /// <summary>Raised with each decoded code while <see cref="IsScanning"/> is true.</summary>
        public event ScanResultDelegate OnScanResult;

        /// <summary>The view shown over the camera picture (here: the whole page).</summary>
        public View CustomOverlay { get; }

        /// <summary>Whether results are delivered; the app turns it off after the first result.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>The torch state; there is no torch here, the value is only kept.</summary>
        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        /// <summary>
        /// Delivers a decoded code as the camera would: raises <see cref="OnScanResult"/> if
        /// scanning. Returns whether it was delivered.
        /// </summary>
        public bool RaiseScanResult(Result result)
        {
            if (!IsScanning || result == null)
            {
                return false;
            }

            OnScanResult?.Invoke(result);
            return true;
        }

        /// <summary>Convenience for the host: a QR code whose text is <paramref name="text"/>.</summary>
        public bool RaiseScanResult(string text)
        {
            return RaiseScanResult(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
