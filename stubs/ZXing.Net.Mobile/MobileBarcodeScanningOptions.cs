// Replacement of ZXing.Net.Mobile's MobileBarcodeScanningOptions, which no registry here serves:
// only the members that utilities.goScan sets.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public bool TryHarder { get; set; }
        public bool UseNativeScanning { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}
