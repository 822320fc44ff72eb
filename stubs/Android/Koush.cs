// Stands in for Koush's UrlImageViewHelper: nothing is downloaded or drawn; the url is recorded on the image view
// (as its image uri, which the device shows).
using Android.Widget;

namespace Koush
{
    public static class UrlImageViewHelper
    {
        public static void SetUrlDrawable(this ImageView imageView, string url) { imageView.SetImageURI(url == null ? null : Android.Net.Uri.Parse(url)); }
    }
}
