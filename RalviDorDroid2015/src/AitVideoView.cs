using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// A video view that reports how much of the video was watched (in percent) when playback
    /// pauses or completes, unless action sending is disabled.
    /// </summary>
    public class AitVideoView : VideoView
    {
        public bool ActionSendingDisabled { get; set; }

        public event EventHandler<int> VideoWatched;

        public AitVideoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Completion += (sender, e) => OnVideoWatched(100);
        }

        public override void Pause()
        {
            if (Duration > 0)
            {
                OnVideoWatched(CurrentPosition * 100 / Duration);
            }
            base.Pause();
        }

        private void OnVideoWatched(int percent)
        {
            if (!ActionSendingDisabled && percent > 0 && VideoWatched != null)
            {
                VideoWatched(this, percent);
            }
        }
    }
}
