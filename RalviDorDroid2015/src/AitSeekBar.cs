using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// A seek bar whose AitProgressChanged fires on every change the user makes and on every
    /// Progress the code sets, even when the value stays the same.
    /// </summary>
    public class AitSeekBar : SeekBar
    {
        public event EventHandler<ProgressChangedEventArgs> AitProgressChanged;

        public AitSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ProgressChanged += (sender, e) =>
            {
                if (e.FromUser)
                    AitProgressChanged?.Invoke(this, e);
            };
        }

        public override int Progress
        {
            get { return base.Progress; }
            set
            {
                base.Progress = value;
                AitProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, base.Progress, false));
            }
        }
    }
}
