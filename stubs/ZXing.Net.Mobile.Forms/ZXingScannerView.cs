// Stand-in for ZXing.Net.Mobile.Forms 2.x ZXingScannerView: the camera; the phone hands it frames and ZXing.Net decodes them.
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), new MobileBarcodeScanningOptions());

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView));

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        /// <summary>A camera frame (32-bit BGRA pixels): decoded while scanning and analyzing; a hit is reported.</summary>
        public void OnFrame(byte[] bgra32, int width, int height)
        {
            // OnFrame is not in ZXing.Net.Mobile; it stands for the renderer's camera callback.
            // Only PossibleFormats and TryHarder reach the reader; UseFrontCameraIfAvailable and
            // AutoRotate are ignored.
            if (!IsScanning || !IsAnalyzing)
                return;
            var reader = new BarcodeReaderGeneric();
            if (Options?.PossibleFormats != null && Options.PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = Options.PossibleFormats;
            reader.Options.TryHarder = Options?.TryHarder ?? false;
            var result = reader.Decode(new RGBLuminanceSource(bgra32, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result == null)
                return;
            Result = result;
            OnScanResult?.Invoke(result);
            if (ScanResultCommand != null && ScanResultCommand.CanExecute(result))
                ScanResultCommand.Execute(result);
        }
    }
}
