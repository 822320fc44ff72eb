/*
 * One step of the purchase flow, used for either receipt or product photos, chosen by mPhotoType.
 * Camera and gallery results come back through OnActivityResult. There each photo is scaled, saved
 * locally under a fresh name and uploaded under that same name. On success the returned url goes
 * into the model's list and the local path into the pager. Because the local and uploaded names
 * match, reopening the step shows the local copy of each url while that file still exists. Next
 * blocks only a receipt step without a valid receipt.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Receipt or product photo step. A photo from the camera or the gallery is scaled, saved under
    /// a new name in the pictures folder and uploaded under that name; the model keeps the
    /// uploaded url, the pager shows the local file while it exists.
    /// </summary>
    public class PurchasePhotosFragment : BaseFragment
    {
        /// <summary>
        /// The two request codes tell the camera and gallery results apart in OnActivityResult.
        /// </summary>
        private const int CameraRequest = 31;
        private const int GalleryRequest = 32;

        private PurchaseViewModel mModel;
        private PurchasePhotoType mPhotoType;
        /// <summary>
        /// Set by TakePhoto and read when the camera result comes back.
        /// </summary>
        private Java.IO.File mCameraFile;
        private ViewPager mPager;
        private TextView mCount;

        public static PurchasePhotosFragment Instanse(PurchaseViewModel model, PurchasePhotoType photoType)
        {
            return new PurchasePhotosFragment { mModel = model, mPhotoType = photoType };
        }

        private List<string> Photos
        {
            // Returns the model's own list, so adding or removing here changes the purchase
            // directly.
            get { return mPhotoType == PurchasePhotoType.Receipt ? mModel.Purchase.ReceiptPhotos : mModel.Purchase.ProductPhotos; }
        }

        private SimpleImageAdapter PhotoAdapter
        {
            get { return (SimpleImageAdapter)mPager.Adapter; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.purchase_photos, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            FindViewById<TextView>(Resource.Id.purchasePhotosTitle).SetText(mPhotoType == PurchasePhotoType.Receipt
                ? Resource.String.purchase_receipt_photos_title
                : Resource.String.purchase_product_photos_title);
            mCount = FindViewById<TextView>(Resource.Id.purchasePhotosCount);
            mPager = FindViewById<ViewPager>(Resource.Id.purchasePhotosPager);
            var adapter = new SimpleImageAdapter();
            foreach (var url in Photos)
            {
                var fileName = System.IO.Path.GetFileName(url);
                // Example: a url ending in "ab12.jpg" shows the local ab12.jpg from the pictures
                // folder if it exists, and the url otherwise.
                adapter.Images.Add(BitmapHelper.IsFileExist(fileName) ? new Java.IO.File(BitmapHelper.PicturesPath, fileName).AbsolutePath : url);
            }
            // Keeps the count label in step with additions and removals in the adapter.
            adapter.ImageCountChanged += (s, count) => UpdateCount();
            mPager.Adapter = adapter;
            UpdateCount();

            FindViewById(Resource.Id.purchaseCameraButton).Click += TakePhoto;
            FindViewById(Resource.Id.purchaseGalleryButton).Click += PickPhoto;
            FindViewById(Resource.Id.purchaseRemovePhotoButton).Click += RemovePhoto;
            FindViewById(Resource.Id.purchaseBackButton).Click += (s, e) => ((INavigable)Activity).PreviousStep();
            FindViewById(Resource.Id.purchaseNextButton).Click += Next;
        }

        public override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Cancelled results and other request codes are ignored.
            if (resultCode != Android.App.Result.Ok || (requestCode != CameraRequest && requestCode != GalleryRequest))
                return;

            // A GUID in "N" format is 32 hex digits without hyphens. The same name is used for the
            // local file and the upload.
            var fileName = Guid.NewGuid().ToString("N") + ".jpg";
            // Only a camera result passes the camera file; a gallery result is read from data.
            var path = SavePhoto(Activity, requestCode == CameraRequest ? mCameraFile : null, data, fileName);
            if (string.IsNullOrEmpty(path))
            {
                AitActivity.Alert(Resource.String.purchase_reset_confirmation_title, Resource.String.purchase_photo_save_error);
                return;
            }

            AitActivity.ShowProgressDialog();
            // After a failed upload, nothing is added to the model or the pager.
            UploadPictureModel.Upload(path, fileName, response => RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();
                Photos.Add(response.FileUrl);
                // A changed photo set allows a loaded purchase to be submitted again.
                mModel.SubmitNotAllowed = false;
                PhotoAdapter.AddImage(path);
                // Shows the photo just added, which is the pager's last page.
                mPager.SetCurrentItem(PhotoAdapter.Count - 1, false);
            }), response =>
            {
                AitActivity.HideProgressDialog();
                AitActivity.Alert(Resource.String.purchase_reset_confirmation_title, response.GetLocalizableErrorMessage());
            });
        }

        private void TakePhoto(object sender, EventArgs e)
        {
            // The out argument assigns mCameraFile even when it is null.
            var intent = CameraIntent(Activity, out mCameraFile);
            if (intent == null)
                AitActivity.Alert(Resource.String.purchase_reset_confirmation_title, Resource.String.purchase_photo_save_error);
            else
                StartActivityForResult(intent, CameraRequest);
        }

        /// <summary>
        /// The camera is asked to write to the temporary picture file; null when storage is
        /// missing.
        /// </summary>
        public static Intent CameraIntent(Context context, out Java.IO.File file)
        {
            // Every shot uses the same temporary name, so only the latest camera photo is kept
            // there.
            file = BitmapHelper.GetImageFile(context, BitmapHelper.TempFileName);
            if (file == null)
                return null;
            // Deleting first means that an existing file in SavePhoto can only be one the camera
            // has just written.
            file.Delete();
            var intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(file));
            return intent;
        }

        /// <summary>
        /// Scales the photo the camera wrote to cameraFile, or the one the answer's uri names (a
        /// file uri read directly, others through the media store), and saves it as fileName in
        /// the pictures folder; returns its path, empty when nothing was saved.
        /// </summary>
        public static string SavePhoto(Context context, Java.IO.File cameraFile, Intent data, string fileName)
        {
            Bitmap bitmap = null;
            // The camera file is used first; if the camera wrote nothing, the answer's uri is
            // tried.
            if (cameraFile != null && cameraFile.Exists())
                bitmap = BitmapHelper.DecodeFile(context, cameraFile.AbsolutePath);
            else if (data?.Data != null)
                bitmap = data.Data.Scheme == "file" ? BitmapHelper.DecodeFile(context, data.Data.Path) : BitmapHelper.LoadBitmap(context, data.Data);
            // The returned path is what OnActivityResult uploads and shows; empty means the
            // save-error alert.
            return bitmap == null ? string.Empty : BitmapHelper.SaveToExternalStorage(context, bitmap, fileName);
        }

        private void PickPhoto(object sender, EventArgs e)
        {
            var intent = new Intent(Intent.ActionGetContent);
            // Accepts any image MIME type.
            intent.SetType("image/*");
            StartActivityForResult(intent, GalleryRequest);
        }

        private void RemovePhoto(object sender, EventArgs e)
        {
            // Nothing to remove from an empty pager.
            if (PhotoAdapter.Empty)
                return;
            int position = mPager.CurrentItem;
            // The model gets the displayed entry, which may be a local path or a url.
            mModel.RemoveImage(PhotoAdapter.Get(position), mPhotoType);
            mModel.SubmitNotAllowed = false;
            PhotoAdapter.RemoveImage(position);
        }

        private void Next(object sender, EventArgs e)
        {
            // Only the by-receipt process needs a receipt photo before going on.
            if (mPhotoType == PurchasePhotoType.Receipt && !mModel.ValidReceipt)
            {
                AitActivity.Alert(Resource.String.purchase_reset_confirmation_title, Resource.String.purchase_receipt_required);
                return;
            }
            ((INavigable)Activity).NextStep();
        }

        private void UpdateCount()
        {
            // The resource template is formatted with the count as its first argument.
            mCount.Text = string.Format(GetString(Resource.String.purchase_photos_count), PhotoAdapter.Count);
        }
    }
}
