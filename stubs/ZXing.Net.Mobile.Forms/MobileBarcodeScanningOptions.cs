// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanningOptions: what the scanner looks for.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool? TryHarder { get; set; }

        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool? AutoRotate { get; set; }
    }
}
