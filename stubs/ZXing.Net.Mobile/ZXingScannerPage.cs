// Replacement of ZXing.Net.Mobile.Forms' ZXingScannerPage, which no registry here serves. The
// device's camera hands each frame to OnCameraFrame, which decodes it with ZXing.Net.
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool HasTorch { get; set; }
        public bool IsTorchOn { get; private set; }
        public bool DefaultOverlayShowFlashButton { get; set; }

        public ZXingScannerPage(MobileBarcodeScanningOptions _options, View _overlay)
        {
            options = _options;
            Content = _overlay;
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

        public void ToggleTorch()
        {
            IsTorchOn = HasTorch && !IsTorchOn;
        }

        /// <summary>
        /// Decodes a camera frame of 32-bit pixels; a barcode of the options' formats raises
        /// OnScanResult while the page scans and analyzes.
        /// </summary>
        public void OnCameraFrame(byte[] _pixels, int _width, int _height)
        {
            if (!IsScanning || !IsAnalyzing)
            {
                return;
            }

            var reader = new BarcodeReaderGeneric
            {
                Options = new DecodingOptions { PossibleFormats = options.PossibleFormats, TryHarder = options.TryHarder }
            };
            Result result = reader.Decode(_pixels, _width, _height, RGBLuminanceSource.BitmapFormat.BGRA32);

            if (result != null)
            {
                OnScanResult?.Invoke(result);
            }
        }
    }
}
