using Android.Content;
using Android.Views;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Media controls of an inline video; the full-screen button shows and hides with them.
    /// </summary>
    public class VideoController : MediaController
    {
        private View mExpandButton;

        public VideoController(Context context, AitVideoView video, View expandButton) : base(context)
        {
            mExpandButton = expandButton;
        }

        public override void Show(int timeout)
        {
            base.Show(timeout);
            mExpandButton.Visibility = ViewStates.Visible;
        }

        public override void Hide()
        {
            base.Hide();
            mExpandButton.Visibility = ViewStates.Gone;
        }
    }
}
