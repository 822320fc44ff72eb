/*
 * Shows a product video in a list cell: first a placeholder image and a play button, then inline
 * playback through a custom video view and media controller once play is tapped. PrepareVideo
 * starts loading along with a 60-second timer. mVideoPrepared is the shared flag: once the
 * prepared event, the error handler or the expand button sets it, the timer's fallback and the
 * error handler stay idle. When loading fails or runs out of time, the video is handed to an
 * external player, and the expand button moves playback into a full-screen activity.
 */
using System;
using System.IO;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using System.Timers;
using Java.IO;
using RalviDor.Core.Utils;
using Android.Util;
using File = Java.IO.File;
using Koush;
using System.ComponentModel;
using Android.Text;

namespace RalviDor.Droid2015
{
	public class VideoCell : ProductInfoCell
	{
        private ProductInfo mVideoInfo;
		private AitVideoView mVideo;
	    private VideoController mVideoController;
	    private bool mVideoPrepared;
	    private Timer mPrepareTimer;
	    private View mPlayButton;
        private ImageView mPlaceholder;
	    private View mExpandButton;
	    private View mProgress;
	    private Android.Net.Uri mVideoUri;

        public VideoCell(ProductInfo videoInfo) : base(videoInfo.RewardEvents)
	    {
            mVideoInfo = videoInfo;
	    }

	    public override CellType Type
		{
			get
			{
				// Inside product details the cell reports its own type, which also selects the
				// other layout in LayoutResourceId.
				return Container != ContainerType.ProductDetails ? CellType.Video : CellType.VideoProductDetails;
			}
		}

		public override long ExpertId
		{
			get
			{
				// The video's own expert id wins; the base value is used when it is null.
				return mVideoInfo.ExpertId ?? base.ExpertId;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = LayoutInflater.From(parent.Context).Inflate(LayoutResourceId, parent, false);
			} 

		    Reward.AssignAndUpdateBadge(convertView);

            ViewHolder.Get<TextView>(convertView, Resource.Id.product_name).Text = mVideoInfo.Name;

		    // These fields are reassigned on each bind, so they point at the views of the last
		    // convertView this cell was given.
		    mVideo = ViewHolder.Get<AitVideoView>(convertView, Resource.Id.pd_video);
            mPlaceholder = ViewHolder.Get<ImageView>(convertView, Resource.Id.pd_video_placeholder);
		    mPlayButton = ViewHolder.Get<View>(convertView, Resource.Id.play);

		    mExpandButton = ViewHolder.Get<View>(convertView, Resource.Id.expand);
		    mProgress = ViewHolder.Get<View>(convertView, Resource.Id.progress);

            SetPlaceholderImage();

		    // Detach before attaching, and detach the handlers of another cell that used this view
		    // before, so a recycled convertView never fires PrepareVideo more than once per click.
		    var boundCell = Bind(convertView) as VideoCell;
		    if (boundCell != null && boundCell != this)
		    {
		        mPlayButton.Click -= boundCell.PrepareVideo;
		        mExpandButton.Click -= boundCell.OpenFullScreenVideo;
		    }
		    mPlayButton.Click -= PrepareVideo;
            mPlayButton.Click += PrepareVideo;

		    return convertView;
		}

		public void OnGlobalViewChanged(Object sender, EventArgs e)
		{
            if (mVideoPrepared)
		    {
                mVideo.Pause();
                mVideoController.Hide();
		    }
		}

        private void OpenVideoIntent()
        {
            // Pauses inline playback first, which happens only if the video was prepared.
            OnGlobalViewChanged(null, null);
			var ctx = mVideo.Context;
			Android.Net.Uri videoUri = mVideoUri;
			try
			{
				Log.Warn("AIT", "Try open video intent");
				var intent = new Intent(Intent.ActionView, videoUri);
                // The intent carries both the URI and the video/mp4 MIME type; with no app to take
                // it, StartActivity throws, which shows the toast and hides the inline view.
                intent.SetDataAndType(videoUri, "video/mp4");
				ctx.StartActivity(intent);
			}
			catch (Exception e)
			{
                Log.Error("AIT", "Fatal error: unable to play video");
				Toast.MakeText(ctx, Resource.String.noVideoApps, ToastLength.Long).Show();
				mVideo.Visibility = ViewStates.Gone;
			}
        }

        private void SetPlaceholderImage()
        {
            // The placeholder URL is the video URL with its extension swapped, e.g. a path ending
            // in clip.mp4 loads clip.png.
            String imageUrl = Path.ChangeExtension(mVideoInfo.Content, ".png");
            UrlImageViewHelper.SetUrlDrawable(mPlaceholder, imageUrl);
        }

	    private void PrepareVideo(Object sender, EventArgs e)
		{
            Log.Info("AIT", "Start preparing video");

	        // A new attempt: an earlier one's outcome and its timer no longer count.
	        mVideoPrepared = false;
	        if (mPrepareTimer != null)
	            mPrepareTimer.Stop();

	        // Kept so OpenVideoIntent can pass the same address to an external player.
	        mVideoUri = Android.Net.Uri.Parse(mVideoInfo.Content);
            mVideo.SetVideoURI(mVideoUri);
			mVideo.ActionSendingDisabled = Logged;
            mVideo.VideoWatched -= OnVideoWatched;
            mVideo.VideoWatched += OnVideoWatched;

            // A new controller is built for each attempt and tied to the expand button;
            // OnGlobalViewChanged hides it once the video is prepared.
            mVideoController = new VideoController(mVideo.Context, mVideo, mExpandButton);
            mVideoController.SetMediaPlayer(mVideo);
            mVideoController.SetAnchorView(mVideo);
            mVideo.SetMediaController(mVideoController);

            mProgress.Visibility = ViewStates.Visible;
            mPlayButton.Visibility = ViewStates.Gone;
	        mVideo.Prepared += PrepareVideoSuccess;
	        mVideo.Error += PrepareVideoError;

	        mExpandButton.Click -= OpenFullScreenVideo;
	        mExpandButton.Click += OpenFullScreenVideo;

            // 60000 ms is a 60-second limit. System.Timers fires on a pool thread, so the check is
            // posted back to the video view's thread before any view is touched.
            Timer timer = new Timer(60000);
	        mPrepareTimer = timer;
		    timer.Elapsed += delegate
		    {
		        mVideo.Post(() => 
                {
                    timer.Stop();
		            // Still unprepared after 60 seconds: restore the play state, stop listening
		            // for a late prepare and open the external player.
		            if (!mVideoPrepared)
		            {
		                mProgress.Visibility = ViewStates.Gone;
		                mPlayButton.Visibility = ViewStates.Visible;
                        mPlaceholder.Visibility = ViewStates.Visible;
		                mVideo.Prepared -= PrepareVideoSuccess;
                        OpenVideoIntent();
		            }
		        });
		    };
		    timer.Start();
		}

        private void PrepareVideoSuccess(Object sender, EventArgs e)
	    {
	        mVideo.Post(() =>
	        {
                // Set on the view's thread before playback, so a later timer check sees the video
                // as prepared and does nothing.
                mVideoPrepared = true;
	            mProgress.Visibility = ViewStates.Gone;
	            mPlaceholder.Visibility = ViewStates.Gone;
	            mVideo.Start();
                Log.Info("AIT", "Video start playing");
	        });
	    }

        private void PrepareVideoError(Object sender, Android.Media.MediaPlayer.ErrorEventArgs e)
	    {
	        // Only the first failure acts; setting the flag also makes the pending timer check do
	        // nothing.
	        if (!mVideoPrepared)
	        {
                mVideoPrepared = true;
                Log.Warn("AIT", "Video error handled");
                mProgress.Visibility = ViewStates.Gone;
                mPlayButton.Visibility = ViewStates.Visible;
                mPlaceholder.Visibility = ViewStates.Visible;
                mVideo.Prepared -= PrepareVideoSuccess;
                OpenVideoIntent();
	        }
	    }

	    private void OpenFullScreenVideo(Object sender, EventArgs e)
	    {
	        Log.Info("AIT", "Set full-screen video mode");
            Intent intent = new Intent(mVideo.Context, typeof(FullScreenVideoActivity));
            intent.PutExtra("VideoUrl", mVideoInfo.Content);
            // The extras carry the video URL and the current position in milliseconds, and inline
            // playback stops before the activity starts.
            intent.PutExtra("SeekPosition", mVideo.CurrentPosition);
            mVideo.StopPlayback();
            mVideo.Context.StartActivity(intent);
            mPlayButton.Visibility = ViewStates.Visible;
            mPlaceholder.Visibility = ViewStates.Visible;
            mVideo.Prepared -= PrepareVideoSuccess;
            // Keeps the timer fallback from opening the external player over the full-screen one.
            mVideoPrepared = true;
	    }

	    private int LayoutResourceId
	    {
	        get 
            { 
                return Type != CellType.VideoProductDetails ? Resource.Layout.cell_video : Resource.Layout.row_product_details_video;
            }
	    }

	    private void OnVideoWatched(object sender, int percent)
	    {
	        // Forwards the watched percentage to the base logging as a video view action.
	        LogActionIfNeeded(mVideo.Context, UserActionType.ViewVideo, mVideoInfo, percent);
	    }
	}
}
