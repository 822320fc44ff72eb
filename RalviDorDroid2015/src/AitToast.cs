using Android.Content;
using Android.Views;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// A long toast showing a picture above its text, as the scan tips do.
    /// </summary>
    public static class AitToast
    {
        public static Toast Make(Context context, int textId, int imageId)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.ait_toast, null);
            view.FindViewById<ImageView>(Resource.Id.toastImage).SetImageResource(imageId);
            view.FindViewById<TextView>(Resource.Id.toastText).SetText(textId);
            return new Toast(context) { View = view, Duration = ToastLength.Long };
        }
    }
}
