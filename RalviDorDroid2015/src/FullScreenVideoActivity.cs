/*
 * Plays the video at the VideoUrl extra in landscape with standard media controls, starting from
 * the SeekPosition extra.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Plays a video over the whole screen from where the inline player stopped; extras
    /// "VideoUrl" and "SeekPosition" (milliseconds).
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Landscape)]
    public class FullScreenVideoActivity : BaseActivity
    {
        private VideoView mVideo;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_full_screen_video);
            mVideo = FindViewById<VideoView>(Resource.Id.video);
            var controller = new MediaController(this);
            // The controller is anchored to the video view so its bar shows over it.
            controller.SetAnchorView(mVideo);
            mVideo.SetMediaController(controller);
            mVideo.SetVideoURI(Android.Net.Uri.Parse(Intent.GetStringExtra("VideoUrl")));
            // Seek and start wait for Prepared; an absent SeekPosition starts at 0.
            mVideo.Prepared += (sender, e) =>
            {
                mVideo.SeekTo(Intent.GetIntExtra("SeekPosition", 0));
                mVideo.Start();
            };
        }

        protected override void OnPause()
        {
            // Playback pauses when the activity leaves the foreground; nothing in this class
            // starts it again.
            mVideo.Pause();
            base.OnPause();
        }
    }
}
