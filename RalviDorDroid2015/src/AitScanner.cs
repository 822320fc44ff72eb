/*
 * Wraps the barcode scanner library for the app's screens. Each scan builds a portrait scanner
 * with flash and an image overlay, and rewrites the library's global decoder settings. A result
 * comes back either awaited through ScanAsync or through barcodeDetected, which raises
 * OnBarcodeDetected once and then drops every subscriber. When NeedCaptureImage is set, a
 * detection also requests one preview frame, and decode saves that frame as a greyscale JPEG for
 * upload. Both result paths strip special characters from the code text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using RalviDor.Core;
using MWBarcodeScanner;
using Java.IO;
using System.Threading.Tasks;
using RectangleF = System.Drawing.RectangleF;

namespace RalviDor.Droid2015
{
	public class AitScanner : IScanSuccessCallback, DecodeCallback
	{
		/// <summary>
		/// Raised on the first detection only. barcodeDetected then clears the whole invocation
		/// list, so each scan needs a fresh subscription.
		/// </summary>
		public event EventHandler<string> OnBarcodeDetected;

		/// <summary>
		/// Requests one captured frame for the next detection. decode resets it to false after
		/// saving, so a later scan captures nothing unless this is set again.
		/// </summary>
		public bool NeedCaptureImage { get; set; }

        public Scanner CreateScanner(Context activityContext)
        {
            Scanner scanner;
            scanner = new Scanner(activityContext);
              scanner.setInterfaceOrientation("Portrait");
                scanner.useFlash = true;
            scanner.overlayMode = ScannerBase.OM_IMAGE;
            // Decoder settings are global to the library, so they are rewritten every time a
            // scanner is created, before the scan starts.
            CustomDecoderInit();

            return scanner;
        }

        public async Task<string> ScanAsync(Context activityContext)
        {
            ScannerResult result = await CreateScanner(activityContext).Scan();
            // A cancelled or empty scan, meaning a null result or a null code, yields an empty
            // string rather than null.
            return result?.code != null ? result.code.RemoveSpecChars() : string.Empty;
        }

        public void Scan(Context activityContext)
        {
            // Callback mode: this instance receives barcodeDetected, and through it the optional
            // frame capture.
            CreateScanner(activityContext).ScanWithCallback(this);
        }

        public void barcodeDetected(MWResult result)
        {
            if (result != null)
            {
                if (NeedCaptureImage)
                {
                    try
                    {
                        // Asks for a single preview frame with this object as the callback; the
                        // frame arrives later in decode. A failure here is only logged, and the
                        // detection is still reported below.
                        CameraManager.get().requestPreviewFrame(this);
                    }
                    catch (Exception)
                    {
                        Android.Util.Log.Error("AIT", "Unable to capture scanner image");
                    }
                }
                if (OnBarcodeDetected != null)
                {
                    OnBarcodeDetected(null, result.text.RemoveSpecChars());
                    // The event is raised with a null sender. Clearing it here means a second
                    // detection from the same scanner reports nothing.
                    OnBarcodeDetected = null;
                }
            }
        }

        public void decode(byte[] data, int width, int height)
        {
            if (NeedCaptureImage)
            {
                // Cleared first, so a frame delivered later does not save and upload another
                // image.
                NeedCaptureImage = false;
                Bitmap bitmap = RenderCroppedGreyscaleBitmap(data, width, height);
                File cache = Application.Context.CacheDir;
                // Saves at JPEG quality 70 and stores the returned path in the static
                // CachedImagePath before UploadAndSend is called with null.
                ScannerCapturedImageModel.CachedImagePath = BitmapHelper.SaveBitmap(File.CreateTempFile("scan_image", ".jpg", cache), bitmap, 70);
                ScannerCapturedImageModel.UploadAndSend(null);
            }
        }

        private Bitmap RenderCroppedGreyscaleBitmap(byte[] data, int width, int height)
        {
            // Reads only the first width*height bytes of the frame, one grey level per pixel.
            // Input rows and output rows are both width long, so the same offset indexes both
            // arrays.
            int[] pixels = new int[width * height];
            byte[] yuv = data;
            int inputOffset = 0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int grey = yuv[inputOffset + x] & 0xff;
                    // Copies the byte into the red, green and blue bytes of an int: grey 0x80
                    // gives 0x00808080.
                    pixels[inputOffset + x] = grey * 0x00010101;
                }
                inputOffset += width;
            }

            // Rgb565 stores 16 bits per pixel, so the 8-bit grey levels lose precision in the
            // bitmap.
            Bitmap result = Bitmap.CreateBitmap(width, height, Bitmap.Config.Rgb565);
            result.SetPixels(pixels, 0, width, 0, 0, width, height);

            return result;
        }

        /// <summary>
        /// Scan areas passed to MWBsetScanningRect. RECT_FULL_1D serves the linear codes and PDF;
        /// the narrower RECT_FULL_2D serves Data Matrix and QR.
        /// </summary>
        private static RectangleF RECT_FULL_1D = new RectangleF(6, 6, 88, 88);
        private static RectangleF RECT_FULL_2D = new RectangleF(20, 6, 60, 88);

        public static void CustomDecoderInit()
        {
            System.Console.WriteLine("Decoder initialization");

            // Place your registration keys (supplied by ManateeWorks) here:
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_39, "RALVIDOR.C39.Android.UDL", "YOUR_MWB_C39_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_93, "RALVIDOR.C93.Android.UDL", "YOUR_MWB_C93_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_25, "RALVIDOR.C25.Android.UDL", "YOUR_MWB_C25_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_128, "RALVIDOR.C128.Android.UDL", "YOUR_MWB_C128_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_DM, "RALVIDOR.DM.Android.UDL", "YOUR_MWB_DM_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_EANUPC, "RALVIDOR", "key");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_QR, "RALVIDOR.QR.Android.UDL", "YOUR_MWB_QR_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_PDF, "RALVIDOR.PDF.Android.UDL", "YOUR_MWB_PDF_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_RSS, "RALVIDOR.DB.Android.UDL", "YOUR_MWB_DB_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_CODABAR, "RALVIDOR.CB.Android.UDL", "YOUR_MWB_CB_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_11, "RALVIDOR.C11.Android.UDL", "YOUR_MWB_C11_KEY");
            BarcodeConfig.MWB_registerCode(BarcodeConfig.MWB_CODE_MASK_MSI, "RALVIDOR.MSI.Android.UDL", "YOUR_MWB_MSI_KEY");

            // Every registered code family is turned on, and both horizontal and vertical scan
            // directions are searched.
            BarcodeConfig.MWB_setActiveCodes(BarcodeConfig.MWB_CODE_MASK_25 | BarcodeConfig.MWB_CODE_MASK_39 | BarcodeConfig.MWB_CODE_MASK_93 | BarcodeConfig.MWB_CODE_MASK_128 | BarcodeConfig.MWB_CODE_MASK_DM | BarcodeConfig.MWB_CODE_MASK_EANUPC | BarcodeConfig.MWB_CODE_MASK_PDF | BarcodeConfig.MWB_CODE_MASK_QR | BarcodeConfig.MWB_CODE_MASK_CODABAR | BarcodeConfig.MWB_CODE_MASK_11 | BarcodeConfig.MWB_CODE_MASK_MSI | BarcodeConfig.MWB_CODE_MASK_RSS);
            BarcodeConfig.MWB_setDirection(BarcodeConfig.MWB_SCANDIRECTION_HORIZONTAL | BarcodeConfig.MWB_SCANDIRECTION_VERTICAL);

            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_25, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_39, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_93, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_128, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_DM, RECT_FULL_2D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_EANUPC, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_PDF, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_QR, RECT_FULL_2D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_RSS, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_CODABAR, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_11, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_MSI, RECT_FULL_1D);

            // If needed use Linear Scanning Level option, with a value greater than the default value 0
            BarcodeConfig.MWB_setLevel(1);
        }
    }
}
