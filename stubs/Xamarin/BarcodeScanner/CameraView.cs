// Stand-in for BarcodeScanner.Mobile.XamarinForms: the camera view; the phone's `scan TEXT` is what it reads.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BarcodeScanner.Mobile
{
    public enum CameraFacing { Back, Front }

    [Flags]
    public enum BarcodeFormats { Code128 = 1, Ean13 = 32, QRCode = 256 }

    public static class Methods
    {
        public static BarcodeFormats SupportedFormats { get; private set; }
        public static void SetSupportBarcodeFormat(BarcodeFormats formats) => SupportedFormats = formats;
    }

    public sealed class BarcodeResult
    {
        public string DisplayValue { get; set; }
    }

    public sealed class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    public class CameraView : View
    {
        public bool IsScanning { get; set; } = true;
        public bool TorchOn { get; set; }
        public CameraFacing CameraFacing { get; set; }
        public float Zoom { get; set; }
        public int ScanInterval { get; set; }
        public bool VibrationOnDetected { get; set; }
        public event EventHandler<OnDetectedEventArg> OnDetected;

        public void Read(string text)
        {
            // This call is the only way a detection happens: it gives one result whose
            // DisplayValue is the typed text, and no camera is driven by the torch, zoom or
            // interval settings.
            if (IsScanning) OnDetected?.Invoke(this, new OnDetectedEventArg { BarcodeResults = new List<BarcodeResult> { new BarcodeResult { DisplayValue = text } } });
        }
    }
}
