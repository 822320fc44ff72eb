// Stands in for Android.Widget of Xamarin.Android: widgets keep text, state and children; lists build their rows through the adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android.Widget views, which keep their text, check state, progress and image in
    /// fields and fire their listeners and events synchronously when these change. A list gets its
    /// rows by calling the adapter's GetView for every position. It does so in a rebuild posted to
    /// the main looper after the adapter is set or NotifyDataSetChanged is called. The internal
    /// methods TapLink, TapRow and ScrollToEnd let the device act on the views. Nothing is measured
    /// or drawn.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent); }

        public new class LayoutParams : MarginLayoutParams
        {
            public GravityFlags Gravity;
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// The weight is ignored here; Android keeps it in the Weight field that shares out
            /// spare space.
            /// </summary>
            public LayoutParams(int width, int height, float weight) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }
    }

    public class TextView : View
    {
        string mText = string.Empty;
        Java.Lang.ICharSequence mFormatted;
        readonly List<ITextWatcher> mWatchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        /// <summary>
        /// Only the text and hint attributes are read here; Android also applies others such as
        /// gravity, textSize and inputType.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var a = attrs as XmlAttributeSet;
            if (a == null) return;
            mText = ResourceTable.Resolve(a.Get("text")) ?? string.Empty;
            Hint = ResourceTable.Resolve(a.Get("hint"));
        }

        public virtual string Text { get { return mText; } set { SetText(value, null); } }
        public Java.Lang.ICharSequence TextFormatted { get { return mFormatted ?? new Java.Lang.String(mText); } set { SetText(value?.ToString(), value); } }
        public void SetText(int resid) { Text = Context.GetString(resid); }
        public virtual string Hint { get; set; }
        public string Error { get; set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; }
        /// <summary>
        /// Text color and compound drawables are ignored in this stub, unlike Android, which
        /// applies them.
        /// </summary>
        public void SetTextColor(Android.Graphics.Color color) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        public Android.Graphics.Typeface Typeface { get; set; }
        /// <summary>
        /// The style is ignored here; Android applies it, faking bold or italic when the typeface
        /// lacks it.
        /// </summary>
        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) { Typeface = tf; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Text.Util.MatchOptions AutoLinkMask { get; set; }
        public InputTypes InputType { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public void AddTextChangedListener(ITextWatcher watcher) { mWatchers.Add(watcher); }

        void SetText(string text, Java.Lang.ICharSequence formatted)
        {
            text = text ?? string.Empty;
            var old = new Java.Lang.String(mText);
            var watchers = mWatchers.ToArray();
            foreach (var w in watchers) w.BeforeTextChanged(old, 0, old.Length(), text.Length);
            mText = text;
            mFormatted = formatted;
            var now = new Java.Lang.String(text);
            foreach (var w in watchers) w.OnTextChanged(now, 0, old.Length(), text.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs());
            if (watchers.Length > 0)
            {
                var editable = new SpannableStringBuilder().Append(text);
                foreach (var w in watchers) w.AfterTextChanged(editable);
            }
        }

        /// <summary>The device taps a clickable span (a link) of the text, if it has one.</summary>
        internal bool TapLink()
        {
            if (MovementMethod == null || !(mFormatted is Android.Text.SpannedText spanned)) return false;
            var span = spanned.Spans.Select(s => s.What).OfType<Android.Text.Style.ClickableSpan>().FirstOrDefault();
            if (span == null) return false;
            span.OnClick(this);
            return true;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        bool mChecked;
        IOnCheckedChangeListener mListener;

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual bool Checked
        {
            get { return mChecked; }
            set
            {
                if (mChecked == value) return;
                mChecked = value;
                mListener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public virtual void Toggle() { Checked = !Checked; }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) { mListener = listener; }
        public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }

        public interface IOnCheckedChangeListener : IJavaObject { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) base.Toggle(); }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>What the view shows: a drawable id or an image uri.</summary>
        internal int ImageResource;
        internal Android.Net.Uri ImageUri;

        public virtual void SetImageResource(int resId) { ImageResource = resId; ImageUri = null; }
        public virtual void SetImageURI(Android.Net.Uri uri) { ImageUri = uri; ImageResource = 0; }
        /// <summary>
        /// The scale type is ignored here; Android uses it to fit the image into the view.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            public static readonly ScaleType FitCenter = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        int mProgress;
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Setting Max here leaves Progress unchanged, while Android lowers the progress to a
        /// smaller new max.
        /// </summary>
        public virtual int Max { get; set; } = 100;
        public virtual int Progress
        {
            get { return mProgress; }
            set
            {
                int p = Math.Max(0, Math.Min(Max, value));
                if (p == mProgress) return;
                mProgress = p;
                OnProgressRefresh(p);
            }
        }
        internal virtual void OnProgressRefresh(int progress) { }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal override void OnProgressRefresh(int progress) { ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, false)); }

        public class ProgressChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The seekBar and progress arguments are dropped, unlike Xamarin, whose args also
            /// expose SeekBar and Progress.
            /// </summary>
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { FromUser = fromUser; }
            public bool FromUser { get; }
        }
    }

    public class RatingBar : AbsSeekBar
    {
        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Rating is a plain value here, not tied to Progress as on Android, and no rating-change
        /// event is raised.
        /// </summary>
        public float Rating { get; set; }
        public bool IsIndicator { get; set; }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        protected BaseAdapter() { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int ViewTypeCount { get { return 1; } }
        public virtual int GetItemViewType(int position) { return 0; }
        public virtual void NotifyDataSetChanged() { Changed?.Invoke(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) { return this[position] as Java.Lang.Object; }
    }

    /// <summary>Rows of a layout whose TextView shows each item's text.</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context mContext;
        readonly int mResource;
        readonly List<T> mObjects;

        public ArrayAdapter(Context context, int resource, IList<T> objects) { mContext = context; mResource = resource; mObjects = new List<T>(objects); }
        public override int Count { get { return mObjects.Count; } }
        public override T this[int position] { get { return mObjects[position]; } }
        public override long GetItemId(int position) { return position; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(mContext).Inflate(mResource, parent, false);
            var text = view as TextView ?? throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = mObjects[position]?.ToString();
            return view;
        }
    }

    /// <summary>A view that shows an adapter's rows; the rows are built on the UI thread after a change, all of them (nothing is measured).</summary>
    public abstract class AdapterView : ViewGroup
    {
        internal IAdapter mAdapter;
        bool mRebuildPosted;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public IOnItemClickListener OnItemClickListener { get; set; }
        public View EmptyView { get; set; }
        public int Count { get { return mAdapter?.Count ?? 0; } }
        /// <summary>
        /// Always 0 here; Android reports the first row actually on screen.
        /// </summary>
        public int FirstVisiblePosition { get { return 0; } }
        internal void SetAdapterInternal(IAdapter adapter)
        {
            if (mAdapter is BaseAdapter old) old.Changed -= RequestRebuild;
            mAdapter = adapter;
            if (adapter is BaseAdapter b) b.Changed += RequestRebuild;
            RequestRebuild();
        }

        internal void RequestRebuild()
        {
            lock (this)
            {
                if (mRebuildPosted) return;
                mRebuildPosted = true;
            }
            Android.OS.Looper.MainLooper.Post(RebuildIfPending);
        }

        internal void RebuildIfPending() { if (mRebuildPosted) Rebuild(); }

        /// <summary>Builds every row through GetView, as a layout pass would (the count is read again after each row, as the list's observer does).</summary>
        internal virtual void Rebuild()
        {
            lock (this) mRebuildPosted = false;
            RemoveAllViews();
            for (int i = 0; i < (mAdapter?.Count ?? 0); i++)
            {
                // convertView is always null here, so no row is reused; Android passes scrapped
                // rows back to be recycled.
                var row = mAdapter.GetView(i, null, this);
                if (row == null) continue;
                if (row.mParent != null) ((ViewGroup)row.mParent).RemoveView(row);
                AddView(row);
            }
            // Only the empty view changes here; Android also hides the list itself while the
            // adapter is empty.
            if (EmptyView != null) EmptyView.Visibility = (mAdapter?.Count ?? 0) == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (OnItemClickListener != null) { OnItemClickListener.OnItemClick(this, view, position, id); return true; }
            if (ItemClick != null) { ItemClick(this, new ItemClickEventArgs(position)); return true; }
            return false;
        }

        /// <summary>The device taps row number <paramref name="position"/>: a row with its own click handler takes it, else the item-click listener.</summary>
        internal bool TapRow(int position)
        {
            var row = GetChildAt(position);
            if (row == null) return false;
            if (row.HasClickHandler) return row.DispatchTap();
            return PerformItemClick(row, position, position < Count ? mAdapter.GetItemId(position) : -1);
        }

        public interface IOnItemClickListener : IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual T Adapter { get { return (T)mAdapter; } set { SetAdapterInternal(value); } }
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1 }
    public enum TranscriptMode { AlwaysScroll = 2 }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        IOnScrollListener mScrollListener;

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Both are stored but have no effect in this stub, unlike Android.
        /// </summary>
        public TranscriptMode TranscriptMode { get; set; }
        public bool StackFromBottom { get; set; }
        public void SetOnScrollListener(IOnScrollListener l) { mScrollListener = l; }

        /// <summary>The device scrolls the list to its end: the listener sees the last rows visible.</summary>
        internal void ScrollToEnd()
        {
            int total = Count, visible = Math.Min(total, 10), first = total - visible;
            mScrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
            mScrollListener?.OnScroll(this, first, visible, total);
            mScrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
        }

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast is printed by the device when shown.</summary>
    public class Toast : Java.Lang.Object
    {
        string mText;
        public Toast(Context context) { }
        public View View { get; set; }
        public ToastLength Duration { get; set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(context) { mText = text, Duration = duration }; }
        public static Toast MakeText(Context context, int resId, ToastLength duration) { return MakeText(context, context.GetString(resId), duration); }
        public void Show() { Device.ShowToast(mText ?? (View == null ? "" : Device.TextsOf(View))); }
        public void Cancel() { }
    }

    public class VideoView : View
    {
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The device plays no video: a source never prepares.</summary>
        public void SetVideoURI(Android.Net.Uri uri) { }
        public void SetMediaController(MediaController controller) { }
        public virtual void Start() { }
        public virtual void Pause() { }
        public void StopPlayback() { CurrentPosition = 0; }
        public virtual void SeekTo(int msec) { CurrentPosition = msec; }
        public virtual int CurrentPosition { get; private set; }
        public virtual int Duration { get { return -1; } }
        public event EventHandler Prepared;
        public event EventHandler<Android.Media.MediaPlayer.ErrorEventArgs> Error;
        public event EventHandler Completion;
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }
        public virtual void SetMediaPlayer(VideoView player) { }
        public virtual void SetAnchorView(View view) { }
        public virtual void Show(int timeout) { }
        public virtual void Hide() { }
    }
}
