/*
 * Lets the user fill product information labels for the last scan and submit them. On creation it
 * requests the label schema for the scan id; the reply fills the list or, if it is empty, shows an
 * alert that closes the screen. mSelected tracks the tapped label. A text label is edited in the
 * single text field, and KeepText copies the text back before another label is chosen or on
 * submit. An image label opens the camera, and the photo is uploaded with its URL stored as the
 * label's content.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The product information labels the user may fill for the last scan, with their points: a tap
    /// on an image label takes its photo, a tap on a text label edits it in the text field. Extra
    /// "filter_images" keeps only the image labels.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
    public class CustomProductInfoPreviewActivity : BaseActivity
    {
        /// <summary>
        /// Request code that OnActivityResult matches to pick out the camera's result.
        /// </summary>
        private const int CameraRequest = 41;

        private bool mFilterImages;
        private ListView mList;
        private EditText mText;
        /// <summary>
        /// The label tapped last; null until the first tap.
        /// </summary>
        private ProductInfoSchemaItem mSelected;
        /// <summary>
        /// The file the camera writes into, read back when the photo returns.
        /// </summary>
        private Java.IO.File mCameraFile;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.custom_product_info);
            InitToolbar();

            mFilterImages = Intent.GetBooleanExtra("filter_images", false);
            mText = FindViewById<EditText>(Resource.Id.customInfoText);
            mText.Visibility = ViewStates.Gone;
            mList = FindViewById<ListView>(Resource.Id.customInfoList);
            mList.Adapter = new LabelAdapter();
            mList.ItemClick += OnLabelClick;
            FindViewById(Resource.Id.customInfoSubmit).Click += Submit;

            ShowProgressDialog();
            // LastAuthentication must be set before this screen opens; its scan id selects the
            // schema.
            ProductInfoSchemaModel.GetSchema(AitApplication.LastAuthentication.ScanId, SchemaSuccess, RequestError);
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetTitle(Resource.String.take_photo_button);
        }

        private LabelAdapter Labels
        {
            get { return (LabelAdapter)mList.Adapter; }
        }

        private void SchemaSuccess(ProductInfoSchemaModel schema)
        {
            // All view work in the schema reply runs on the UI thread.
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // Filtering can leave no labels, so Empty is checked again afterwards.
                if (mFilterImages && !schema.Empty)
                    schema.FilterImageLabels();
                if (schema.Empty)
                    Alert(Resource.String.take_photo_button, Resource.String.custom_info_empty, (s, e) => Finish());
                else
                    Labels.UpdateListItems(schema.Labels);
            });
        }

        /// <summary>
        /// Shared failure handler for the schema, upload and submit requests.
        /// </summary>
        private void RequestError(BaseResponse response)
        {
            HideProgressDialog();
            Alert(Resource.String.take_photo_button, response.GetLocalizableErrorMessage());
        }

        private void OnLabelClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The previous text label's edit is saved before mSelected moves to the new label.
            KeepText();
            mSelected = Labels.Get(e.Position);
            if (LabelAdapter.IsImage(mSelected))
            {
                mText.Visibility = ViewStates.Gone;
                // CameraIntent sets mCameraFile; with a null intent no camera is started.
                var intent = PurchasePhotosFragment.CameraIntent(this, out mCameraFile);
                if (intent != null)
                    StartActivityForResult(intent, CameraRequest);
            }
            else
            {
                mText.Hint = mSelected.Name;
                // The field shows the label's saved content, so going back to a label restores its
                // text.
                mText.Text = mSelected.Content;
                mText.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// The text field's value belongs to the text label chosen last.
        /// </summary>
        private void KeepText()
        {
            if (mSelected != null && !LabelAdapter.IsImage(mSelected))
            {
                // Text is trimmed, so whitespace alone becomes empty and Submit leaves that label
                // out.
                mSelected.Content = mText.Text.Trim();
                Labels.NotifyDataSetChanged();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != CameraRequest || resultCode != Result.Ok)
                return;

            // The label is kept now, so the uploaded URL goes to the label that was photographed
            // even if another is tapped meanwhile.
            var label = mSelected;
            // A fresh name per photo, 32 hex digits plus .jpg, so uploads don't share a file name.
            var fileName = Guid.NewGuid().ToString("N") + ".jpg";
            var path = PurchasePhotosFragment.SavePhoto(this, mCameraFile, data, fileName);
            // An empty path means the photo wasn't saved, so no upload is tried.
            if (string.IsNullOrEmpty(path))
            {
                Alert(Resource.String.take_photo_button, Resource.String.purchase_photo_save_error);
                return;
            }
            ShowProgressDialog();
            UploadPictureModel.Upload(path, fileName, response => RunOnUiThread(() =>
            {
                HideProgressDialog();
                label.Content = response.FileUrl;
                Labels.NotifyDataSetChanged();
            }), RequestError);
        }

        private void Submit(object sender, EventArgs e)
        {
            // Text still in the field counts even if no other label was tapped after typing.
            KeepText();
            // Only labels with non-blank content are sent: three labels with one photo URL send
            // one.
            var filled = Labels.GetAll().Where(l => !string.IsNullOrWhiteSpace(l.Content)).ToList();
            if (!filled.Any())
            {
                Alert(Resource.String.take_photo_button, ValidationError.EmptyRequiredFields.GetLocalizableErrorMessage());
                return;
            }

            ShowProgressDialog();
            var scanId = AitApplication.LastAuthentication.ScanId;
            CustomProductInfoModel.Create(scanId, AitApplication.Language, filled).SubmitProductInfo(response =>
            {
                // The photos earn the points the product screen's photo button promised.
                if (mFilterImages)
                    UserAction.Log(new UserAction { ActionType = UserActionType.PurchasePhoto, Barcode = AitApplication.LastBarcode, ScanId = scanId });
                HideProgressDialog();
                // The activity closes once the success alert is answered.
                Alert(Resource.String.purchase_success_title, Resource.String.custom_info_success, (s, a) => Finish());
            }, RequestError);
        }

        private class LabelAdapter : AitAdapter<ProductInfoSchemaItem>
        {
            public static bool IsImage(ProductInfoSchemaItem label)
            {
                // Image, standalone image and carousel image labels take a photo; every other type
                // is edited as text.
                return label.TypeCode == ProductInfoType.Image || label.TypeCode == ProductInfoType.StandaloneImage || label.TypeCode == ProductInfoType.CarouselImage;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var label = Get(position);
                if (convertView == null)
                    convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_location, parent, false);
                var resources = parent.Context.Resources;
                // Labels with points show them through the formatted string; zero or fewer points
                // show the name alone.
                ViewHolder.Get<TextView>(convertView, Resource.Id.title).Text = label.RewardPoints > 0
                    ? string.Format(resources.GetString(Resource.String.custom_info_label_points), label.Name, label.RewardPoints)
                    : label.Name;
                // Empty content shows the not-filled text; an image label with content shows a
                // fixed photo-added text instead of its URL.
                ViewHolder.Get<TextView>(convertView, Resource.Id.details).Text = string.IsNullOrEmpty(label.Content)
                    ? resources.GetString(Resource.String.custom_info_not_filled)
                    : IsImage(label) ? resources.GetString(Resource.String.custom_info_photo_added) : label.Content;
                return convertView;
            }
        }
    }
}
