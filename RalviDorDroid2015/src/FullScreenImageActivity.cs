/*
 * Shows the image at the image_url extra across the screen, with image_title as the toolbar title
 * and an up button.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Koush;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// One image over the whole screen; extras "image_title" and "image_url".
    /// </summary>
    [Activity]
    public class FullScreenImageActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_full_screen_image);
            InitToolbar();
            // The carousel passes here the URL of an image's original, with _orig before the
            // extension.
            UrlImageViewHelper.SetUrlDrawable(FindViewById<ImageView>(Resource.Id.image), Intent.GetStringExtra("image_url"));
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.Title = Intent.GetStringExtra("image_title");
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }
    }
}
