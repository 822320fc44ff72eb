// Stands in for Android.Views, Android.Views.InputMethods and Android.Util of Xamarin.Android: views keep the state the app reads back; nothing is drawn or measured.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidHost;

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject { }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message) { }
    }

    public static class Log
    {
        /// <summary>
        /// Every level returns 0, where Android's Log methods return the number of bytes written.
        /// </summary>
        static int Write(string level, string tag, string msg) { Device.Logcat(level + "/" + tag + ": " + msg); return 0; }
        public static int Debug(string tag, string msg) { return Write("D", tag, msg); }
        public static int Info(string tag, string msg) { return Write("I", tag, msg); }
        public static int Warn(string tag, string msg) { return Write("W", tag, msg); }
        public static int Error(string tag, string msg) { return Write("E", tag, msg); }
        public static int Wtf(string tag, string msg) { return Write("A", tag, msg); }
    }

    public class DisplayMetrics : Java.Lang.Object { }

}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Center = 17 }

    [Flags]
    public enum SoftInput { StateHidden = 2, AdjustResize = 16 }

    public enum MotionEventActions { Down = 0, Up = 1 }


    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public interface IViewParent : IJavaObject { }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        internal string mIdName;
        internal ViewGroup mParent;
        ViewStates mVisibility;
        bool mFocused;
        IOnClickListener mClickListener;
        EventHandler mClick;

        public View(Context context) { Context = context; Id = NoId; }
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var a = attrs as XmlAttributeSet;
            if (a == null) return;
            var id = a.Get("id");
            if (id != null) { mIdName = ResourceTable.EntryName(id); Id = ResourceTable.IdFor(id); }
            switch (a.Get("visibility")) { case "gone": mVisibility = ViewStates.Gone; break; case "invisible": mVisibility = ViewStates.Invisible; break; }
        }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.Instance; } }
        public virtual int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get { return mVisibility; } set { mVisibility = value; } }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Selected { get; set; }
        public bool FilterTouchesWhenObscured { get; set; }
        public bool IsInEditMode { get { return false; } }
        /// <summary>
        /// A view with no parent counts as shown here, while Android also requires the view to be
        /// attached to a window.
        /// </summary>
        public bool IsShown { get { for (View v = this; v != null; v = v.mParent) if (v.Visibility != ViewStates.Visible) return false; return true; } }
        public IViewParent Parent { get { return mParent; } }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// Any view that has a parent gets the shared token, even in a tree that is never attached,
        /// where Android returns null.
        /// </summary>
        public Android.OS.IBinder WindowToken { get { return mParent == null && !(this is Android.App.DecorView) ? null : sWindowToken; } }
        static readonly Android.OS.IBinder sWindowToken = new Android.OS.Binder();

        /// <summary>
        /// Padding is not stored, unlike Android, which keeps it for layout and for reading back.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public virtual void SetBackgroundColor(Android.Graphics.Color color) { }

        public bool Post(Action action) { Android.OS.Looper.MainLooper.Post(action); return true; }

        /// <summary>
        /// Focus moves and true is returned even for a view that is not focusable, hidden or
        /// disabled, cases where Android returns false.
        /// </summary>
        public bool RequestFocus()
        {
            View root = this;
            while (root.mParent != null) root = root.mParent;
            if (root.FindFocus() is View old) old.mFocused = false;
            mFocused = true;
            return true;
        }
        internal View FindFocus()
        {
            if (mFocused) return this;
            if (this is ViewGroup g) foreach (var c in g.Children) { var f = c.FindFocus(); if (f != null) return f; }
            return null;
        }

        public View FindViewById(int id) { return FindViewTraversal(v => v.Id == id); }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }
        internal virtual View FindViewTraversal(Func<View, bool> match) { return match(this) ? this : null; }

        public event EventHandler Click
        {
            add { mClickListener = null; mClick += value; Clickable = true; }
            remove { mClick -= value; }
        }
        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnClickListener(IOnClickListener l) { mClickListener = l; mClick = null; Clickable = l != null; }
        internal bool HasClickHandler { get { return mClickListener != null || mClick != null; } }

        public virtual bool PerformClick()
        {
            if (mClickListener != null) { mClickListener.OnClick(this); return true; }
            if (mClick != null) { mClick(this, EventArgs.Empty); return true; }
            return false;
        }

        /// <summary>A finger goes down and up on the view, as the device's tap does.</summary>
        internal bool DispatchTap()
        {
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
            {
                var e = new MotionEvent(action);
                if (Touch != null)
                {
                    var args = new TouchEventArgs(true, e);
                    Touch(this, args);
                    if (args.Handled) return true;
                }
            }
            // The click runs even when the view is disabled or not clickable, while Android's
            // disabled views take the touch without clicking.
            return PerformClick();
        }

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> mChildren = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal IReadOnlyList<View> Children { get { return mChildren; } }
        public int ChildCount { get { return mChildren.Count; } }
        public View GetChildAt(int index) { return index >= 0 && index < mChildren.Count ? mChildren[index] : null; }
        public int IndexOfChild(View child) { return mChildren.IndexOf(child); }

        public virtual void AddView(View child) { AddView(child, -1); }
        public virtual void AddView(View child, int index) { AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams()); }
        public virtual void AddView(View child, LayoutParams @params) { AddView(child, -1, @params); }
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.mParent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.mParent = this;
            if (index < 0 || index > mChildren.Count) mChildren.Add(child); else mChildren.Insert(index, child);
        }
        public virtual void RemoveView(View view) { if (mChildren.Remove(view)) view.mParent = null; }
        public virtual void RemoveAllViews() { foreach (var c in mChildren) c.mParent = null; mChildren.Clear(); }

        protected virtual LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new MarginLayoutParams(Context, attrs); }

        internal override View FindViewTraversal(Func<View, bool> match)
        {
            if (match(this)) return this;
            foreach (var c in mChildren.ToArray()) { var v = c.FindViewTraversal(match); if (v != null) return v; }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public int Width, Height;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            /// <summary>
            /// The layout_width and layout_height attributes are ignored and both default to
            /// WrapContent, whereas Android reads them from the XML.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : this(WrapContent, WrapContent) { }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    /// <summary>Builds view trees from the app's Resources/layout XML.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context mContext;
        LayoutInflater(Context context) { mContext = context; }
        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return LayoutBuilder.Inflate(mContext, resource, root, attachToRoot);
        }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem FindItem(int id);
        void RemoveItem(int id);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        IMenuItem SetIcon(int iconRes);
    }

    /// <summary>An options menu: items the activity and its fragments add.</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> mItems = new List<MenuItem>();
        public IMenuItem FindItem(int id) { return mItems.FirstOrDefault(i => i.mId == id); }
        public void RemoveItem(int id) { mItems.RemoveAll(i => i.mId == id); }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal int mId;
        internal string mTitle, mIdName;
        public int ItemId { get { return mId; } }
        /// <summary>
        /// The icon is ignored and not kept.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) { return this; }
    }

    /// <summary>Reads Resources/menu/NAME.xml into a menu.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            var doc = ResourceTable.LoadXml("menu", menuRes);
            foreach (var e in doc.Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                string attr(string name) { return e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value; }
                var id = attr("id");
                var item = new MenuItem { mId = id == null ? 0 : ResourceTable.IdFor(id), mTitle = ResourceTable.Resolve(attr("title")), mIdName = id == null ? null : ResourceTable.EntryName(id) };
                ((Menu)menu).mItems.Add(item);
            }
        }
    }

    public interface IWindowManager : IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) { return true; }
    }
}
