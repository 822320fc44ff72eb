// Stands in for the ManateeWorks barcode scanner SDK (MWBarcodeScanner): a scanner device behind its licence check.
// MWB_registerCode refuses every key, so no code type is ever registered and the scanner decodes nothing.
using System.Drawing;
using System.Threading.Tasks;
using Android.Content;

namespace MWBarcodeScanner
{
    public static class BarcodeConfig
    {
        public const int MWB_RT_OK = 0, MWB_RTREG_INVALID_KEY = -1;
        public const int MWB_CODE_MASK_39 = 1, MWB_CODE_MASK_93 = 2, MWB_CODE_MASK_25 = 4, MWB_CODE_MASK_128 = 8,
            MWB_CODE_MASK_DM = 16, MWB_CODE_MASK_EANUPC = 32, MWB_CODE_MASK_QR = 64, MWB_CODE_MASK_PDF = 128,
            MWB_CODE_MASK_RSS = 256, MWB_CODE_MASK_CODABAR = 512, MWB_CODE_MASK_11 = 1024, MWB_CODE_MASK_MSI = 2048;
        public const int MWB_SCANDIRECTION_HORIZONTAL = 1, MWB_SCANDIRECTION_VERTICAL = 2;

        /// <summary>The licence check: no key is valid on this device.</summary>
        public static int MWB_registerCode(int codeMask, string userName, string key) { return MWB_RTREG_INVALID_KEY; }
        public static int MWB_setActiveCodes(int codeMask) { return MWB_RT_OK; }
        public static int MWB_setDirection(int direction) { return MWB_RT_OK; }
        public static int MWBsetScanningRect(int codeMask, RectangleF rect) { return MWB_RT_OK; }
        public static int MWB_setLevel(int level) { return MWB_RT_OK; }
    }

    public class MWResult : Java.Lang.Object
    {
        public string text;
    }

    public class ScannerResult
    {
        public string code;
    }

    public interface IScanSuccessCallback { }
    public interface DecodeCallback { }

    public class ScannerBase
    {
        public const int OM_IMAGE = 2;
    }

    /// <summary>An unregistered scanner: the person sees the camera, nothing is decoded, and closing it gives no code.</summary>
    public class Scanner : ScannerBase
    {
        public bool useFlash;
        public int overlayMode;
        public Scanner(Context context) { }
        public void setInterfaceOrientation(string orientation) { }
        public Task<ScannerResult> Scan() { return Task.FromResult(new ScannerResult()); }
        public void ScanWithCallback(IScanSuccessCallback callback) { }
    }

    public class CameraManager
    {
        static readonly CameraManager sInstance = new CameraManager();
        public static CameraManager get() { return sInstance; }
        /// <summary>No preview frame exists while nothing is decoded.</summary>
        public void requestPreviewFrame(DecodeCallback callback) { }
    }
}
