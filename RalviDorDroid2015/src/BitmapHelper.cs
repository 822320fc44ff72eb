/*
 * Loads photos into memory at a capped size and writes bitmaps out as JPEG files. A gallery URI is
 * resolved to a file path through the media content provider. Both the path and the byte-array
 * decoders run a bounds-only pass, pick a power-of-two sample size, decode at 16 bits per pixel
 * and then shrink the result so its longest side is at most MaxSideSize. Saving targets either the
 * shared Pictures/Ralvidor folder or the app's private images directory, and returns the file's
 * absolute path, or an empty string on failure.
 */
using System;
using Android.Content;
using System.IO;
using Android.Graphics;
using Android.Net;
using Android.Database;
using Android.OS;
using Android.Provider;

namespace RalviDor.Droid2015
{
    public class BitmapHelper
    {
        /// <summary>
        /// Upper bound in pixels for the longest side of a bitmap returned by the decoders; both
        /// GetScaleFactor and Scale read it.
        /// </summary>
        public const int MaxSideSize = 800;
        /// <summary>
        /// Built once, when the class is first used, so every read during the process gives the
        /// same timestamped name.
        /// </summary>
        public static string TempFileName = DateTime.UtcNow.ToString("dd_MM_yy-hh_mm_ss") + ".jpg";
        public static Bitmap LoadBitmap(Context context, Android.Net.Uri imageUri)
        {
            string[] columns = { MediaStore.Images.Media.InterfaceConsts.Data };
            // Asks the content resolver for the file-system path column of the picked image.
            ICursor cursor = context.ContentResolver.Query(imageUri, columns, null, null, null);
            string imageFilePath;
            try
            {
                // Only the first row is read, and the column index is looked up by name rather
                // than taken as a fixed position.
                cursor.MoveToFirst();

                int columnIndex = cursor.GetColumnIndex(columns[0]);
                imageFilePath = cursor.GetString(columnIndex);
            }
            finally
            {
                // Closes the cursor even when reading the row throws, so the file is decoded only
                // after the query is released.
                cursor.Close();
            }

            return DecodeFile(context, imageFilePath);
        }

        public static Bitmap DecodeFile(Context context, string path)
        {
            // The first pass reads only the dimensions into OutWidth and OutHeight without
            // allocating pixels, so the sample size can be chosen before the full decode.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };

            BitmapFactory.DecodeFile(path, options);
            int samplingScale = GetScaleFactor(options.OutWidth, options.OutHeight);
            options.InJustDecodeBounds = false;
            // RGB565 uses two bytes per pixel instead of four, which halves the memory of the
            // decoded image.
            options.InPreferredConfig = Bitmap.Config.Rgb565;
            options.InDither = false;
            options.InSampleSize = samplingScale;

            // Sampling only gets near the target size; Scale then trims the result to MaxSideSize.
            return Scale(BitmapFactory.DecodeFile(path, options));
        }


        /// <summary>
        /// Same two-pass decode as the path overload, reading from an in-memory buffer instead.
        /// </summary>
        public static Bitmap DecodeFile(Context context, byte[] rawBytes)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };

            BitmapFactory.DecodeByteArray(rawBytes, 0, rawBytes.Length, options);
            int samplingScale = GetScaleFactor(options.OutWidth, options.OutHeight);
            options.InJustDecodeBounds = false;
            options.InPreferredConfig = Bitmap.Config.Rgb565;
            options.InDither = false;
            options.InSampleSize = samplingScale;

            return Scale(BitmapFactory.DecodeByteArray(rawBytes, 0, rawBytes.Length, options));
        }

        public static Java.IO.File PicturesPath
        {
            get { return new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory + "/Pictures/Ralvidor"); }
        }

        public static Java.IO.File GetImageFile(Context context, string fileName)
        {
            var state = Android.OS.Environment.ExternalStorageState;
            // Returns null when external storage is not mounted; SaveToExternalStorage turns that
            // into an empty path.
            if (!state.Equals(Android.OS.Environment.MediaMounted))
                return null;

            //Save data to external storage
            var root = PicturesPath;
            // Mkdirs also creates any missing parent folders.
            if (!root.Exists())
                root.Mkdirs();

            return new Java.IO.File(root,fileName);
        }

	    public static string SaveToExternalStorage(Context context, Bitmap bitmap, string fileName)
	    {
	        var file = GetImageFile(context, fileName);
	        if (file == null)
	            return string.Empty;

	        return SaveBitmap(file, bitmap);
	    }

	    public static string SaveToInternalStorage(Context context, Bitmap bitmap, string fileName)
	    {
	        var file = new Java.IO.File(new ContextWrapper(context).GetDir("images", FileCreationMode.Private),
	            fileName);

	        return SaveBitmap(file, bitmap);
	    }

	    public static string SaveBitmap(Java.IO.File file, Bitmap bitmap, int quality = 100)
	    {
            try
            {
                // FileMode.Create overwrites an existing file of the same name.
                using (var stream = new FileStream(file.AbsolutePath, FileMode.Create))
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);    
                }
                
            }
            catch (Exception ex)
            {
                // Any failure in opening or writing is logged and reported as an empty string, so
                // callers test the return value instead of catching.
                Android.Util.Log.Error("AIT", ex.StackTrace);
                return string.Empty;
            }

	        return file.AbsolutePath;
	    }

        public static bool IsFileExist(string fileName)
        {
            var file = new Java.IO.File(PicturesPath,fileName);
            if (file.Exists())
                return true;
            return false;
        }

        public static string Rename(string oldName,string newName)
        {
            var oldFile = new Java.IO.File(PicturesPath, oldName);
            if (oldFile.Exists())
            {
                var newFile = new Java.IO.File(PicturesPath, newName);
                // Whenever the old file existed, the new path is returned; if it did not, the old
                // path comes back unchanged.
                oldFile.RenameTo(newFile);
                return newFile.AbsolutePath;
            }
            return oldFile.AbsolutePath;
        }

        private static int GetScaleFactor(int width, int height)
        {
            int scaleFactor = 1;

            // The sample size doubles while half of both sides still exceeds the limit. Example:
            // 4000x3000 gives halves of 2000 and 1500. At 1 both exceed 800, so the size becomes
            // 2. Then 1000 and 750 stop the loop, giving 2 and a decode near 2000x1500. An image
            // over the limit on only one side, such as 1000x600, stays at 1.
            if (height > MaxSideSize || width > MaxSideSize)
            {
                var heightRatio = height / 2;
                var widthRatio = width / 2;

                while ((heightRatio / scaleFactor) > MaxSideSize && (widthRatio / scaleFactor) > MaxSideSize)
                {
                    scaleFactor *= 2;
                }
            }

            return scaleFactor;
        }

        public static Bitmap Scale(Bitmap sourceBitmap)
        {
            // A file the decoder could not read gives no bitmap.
            if (sourceBitmap == null)
                return null;
            float max = Math.Max(sourceBitmap.Width, sourceBitmap.Height);
            if (max <= MaxSideSize)
                return sourceBitmap;

            // The ratio keeps the aspect. For 2000x1500, 800/2000 = 0.4 gives 800x600, and the int
            // casts drop any fraction.
            float scale = MaxSideSize / max;
            int bitmapWidth = (int)(sourceBitmap.Width * scale);
            int bitmapHeight = (int)(sourceBitmap.Height * scale);

            // Filtering is off, so scaling uses nearest-neighbour sampling.
            return Bitmap.CreateScaledBitmap(sourceBitmap, bitmapWidth, bitmapHeight, false);
        }
    }
}
