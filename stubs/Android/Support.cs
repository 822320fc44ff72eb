// Stands in for the Android support libraries of Xamarin.Android (Android.Support.V4.App, .V4.View, .V7.App,
// .V7.Widget, .Design.Widget): fragments with their lifecycle, the pager, the app-compat activity and action bar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class FragmentActivity : Activity
    {
        FragmentManager mFragments;
        readonly Dictionary<int, Fragment> mFragmentRequests = new Dictionary<int, Fragment>();

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager { get { return mFragments ?? (mFragments = new FragmentManager(this, null)); } }
        internal override void DispatchState(int state) { SupportFragmentManager.SetState(state); }

        /// <summary>A request a fragment made carries its index in the upper 16 bits; its result goes back to that fragment.</summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            int index = requestCode >> 16;
            if (index != 0)
            {
                if (mFragmentRequests.TryGetValue(index, out var f)) f.OnActivityResult(requestCode & 0xffff, resultCode, data);
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        internal int FragmentRequest(Fragment f, int requestCode)
        {
            int index = mFragmentRequests.FirstOrDefault(kv => kv.Value == f).Key;
            if (index == 0) mFragmentRequests[index = mFragmentRequests.Count + 1] = f;
            // Bits of requestCode above the low 16 are dropped silently, unlike the support
            // library, which throws IllegalArgumentException for such a code.
            return (index << 16) | (requestCode & 0xffff);
        }

        internal override void AddFragmentMenus(Menu menu, MenuInflater inflater) { SupportFragmentManager.CreateMenus(menu, inflater); }
        internal override bool FragmentItemSelected(IMenuItem item) { return SupportFragmentManager.ItemSelected(item); }
    }

    public class Fragment : Java.Lang.Object
    {
        internal int mState;
        internal FragmentManager mManager;
        internal FragmentManager mChild;
        internal int mContainerId;
        internal FragmentActivity mActivity;
        bool mHasMenu;

        public Fragment() { }

        public FragmentActivity Activity { get { return mActivity; } }
        public Context Context { get { return mActivity; } }
        public Android.Content.Res.Resources Resources
        {
            get { return mActivity?.Resources ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to a context."); }
        }
        public View View { get; internal set; }
        public bool IsAdded { get { return mManager != null && mActivity != null; } }
        public Fragment ParentFragment { get { return mManager?.mParent; } }
        public FragmentManager ChildFragmentManager
        {
            get { return mChild ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " has not been attached yet."); }
        }
        public bool HasOptionsMenu
        {
            get { return mHasMenu; }
            set { if (mHasMenu == value) return; mHasMenu = value; if (IsAdded) mActivity.InvalidateOptionsMenu(); }
        }

        public string GetString(int resId) { return Resources.GetString(resId); }
        public void StartActivity(Intent intent) { AttachedActivity.StartActivity(intent); }
        public void StartActivityForResult(Intent intent, int requestCode) { var a = AttachedActivity; a.StartActivityForResult(intent, a.FragmentRequest(this, requestCode)); }
        FragmentActivity AttachedActivity { get { return mActivity ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to Activity"); } }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
    }

    /// <summary>
    /// No dialog here: DialogFragment adds nothing to Fragment, while the support library's
    /// DialogFragment shows its content in a Dialog.
    /// </summary>
    public class DialogFragment : Fragment
    {
    }

    /// <summary>Keeps the added fragments and moves them through their lifecycle with the activity (or parent fragment).</summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;
        internal readonly FragmentActivity mActivity;
        internal readonly Fragment mParent;
        int mState;
        readonly List<Fragment> mAdded = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity, Fragment parent) { mActivity = activity; mParent = parent; }

        public IList<Fragment> Fragments { get { return mAdded.ToList(); } }
        public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }

        internal void Add(Fragment f, int containerId)
        {
            if (mAdded.Contains(f)) throw new Java.Lang.IllegalStateException("Fragment already added: " + f.GetType().Name);
            f.mManager = this;
            f.mContainerId = containerId;
            mAdded.Add(f);
            MoveTo(f, mState);
        }

        internal void Remove(Fragment f)
        {
            if (!mAdded.Contains(f)) return;
            MoveTo(f, Initializing);
            mAdded.Remove(f);
            f.mManager = null;
        }

        /// <summary>Replace: the fragments in that container go, the new one comes.</summary>
        internal void Replace(int containerId, Fragment f)
        {
            foreach (var old in mAdded.Where(x => x.mContainerId == containerId && x != f).ToArray()) Remove(old);
            Add(f, containerId);
        }

        internal void SetState(int state)
        {
            mState = state;
            foreach (var f in mAdded.ToArray()) MoveTo(f, state);
        }

        ViewGroup Container(int id)
        {
            var v = mParent != null ? mParent.View?.FindViewById(id) : mActivity.FindViewById(id);
            return v as ViewGroup ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + id.ToString("x") + " (" + ResourceTable.NameOf(id) + ") for fragment " + mAdded.LastOrDefault(f => f.mContainerId == id)?.GetType().Name);
        }

        /// <summary>Runs the fragment's lifecycle calls up or down to the target state.</summary>
        internal void MoveTo(Fragment f, int target)
        {
            while (f.mState < target)
            {
                switch (f.mState)
                {
                    case Initializing:
                        f.mActivity = mActivity;
                        f.mChild = new FragmentManager(mActivity, f);
                        // The saved state is always null, because these fragments are never saved
                        // or recreated; the support library passes a Bundle when it restores a
                        // fragment.
                        f.OnCreate(null);
                        break;
                    case Created:
                        var container = Container(f.mContainerId);
                        f.View = f.OnCreateView(LayoutInflater.From(mActivity), container, null);
                        if (f.View != null && f.View.mParent == null) container.AddView(f.View);
                        f.OnActivityCreated(null);
                        break;
                    // The step from ActivityCreated to Started has no case and calls nothing,
                    // because this Fragment has no OnStart; the support library calls onStart
                    // there. Only the step to Resumed calls OnResume.
                    case Started: f.OnResume(); break;
                }
                f.mState++;
                f.mChild.SetState(f.mState);
                if (f.HasOptionsMenu && f.mState == ActivityCreated) mActivity.InvalidateOptionsMenu();
            }
            while (f.mState > target)
            {
                f.mChild.SetState(f.mState - 1);
                switch (f.mState)
                {
                    case Resumed: f.OnPause(); break;
                    case Started: f.OnStop(); break;
                    // The view is detached and dropped with no OnDestroyView call, which the
                    // support library makes at this step.
                    case ActivityCreated:
                        (f.View?.mParent as ViewGroup)?.RemoveView(f.View);
                        f.View = null;
                        if (f.HasOptionsMenu) mActivity.InvalidateOptionsMenu();
                        break;
                    case Created:
                        f.OnDestroy();
                        f.OnDetach();
                        f.mActivity = null;
                        break;
                }
                f.mState--;
            }
        }

        IEnumerable<Fragment> MenuFragments { get { return mAdded.Where(f => f.mState >= ActivityCreated).ToArray(); } }

        internal void CreateMenus(Menu menu, MenuInflater inflater)
        {
            foreach (var f in MenuFragments)
            {
                if (f.HasOptionsMenu) f.OnCreateOptionsMenu(menu, inflater);
                f.mChild.CreateMenus(menu, inflater);
            }
        }

        internal bool ItemSelected(IMenuItem item)
        {
            foreach (var f in MenuFragments)
                if ((f.HasOptionsMenu && f.OnOptionsItemSelected(item)) || f.mChild.ItemSelected(item)) return true;
            return false;
        }
    }

    /// <summary>Operations run together on the UI thread after Commit (at once with CommitNow).</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager mManager;
        readonly List<Action> mOps = new List<Action>();
        bool mCommitted;

        internal FragmentTransaction(FragmentManager manager) { mManager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) { return Op(fragment, () => mManager.Add(fragment, containerViewId)); }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { return Op(fragment, () => mManager.Replace(containerViewId, fragment)); }
        public FragmentTransaction Remove(Fragment fragment) { return Op(fragment, () => mManager.Remove(fragment)); }

        FragmentTransaction Op(Fragment f, Action op)
        {
            if (f == null) throw new Java.Lang.IllegalArgumentException("Cannot add a null fragment");
            mOps.Add(op);
            return this;
        }

        public int Commit()
        {
            if (mCommitted) throw new Java.Lang.IllegalStateException("commit already called");
            mCommitted = true;
            Looper.MainLooper.Post(Run);
            // Always 0; the support library returns -1 for a transaction that was not added to the
            // back stack, and no transaction here can be.
            return 0;
        }

        public void CommitNowAllowingStateLoss() { mCommitted = true; Run(); }
        void Run() { foreach (var op in mOps) op(); }
    }

    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager mManager;
        FragmentTransaction mCurrent;

        protected FragmentStatePagerAdapter(FragmentManager fm) { mManager = fm; }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var f = GetItem(position);
            if (f == null) return null;
            (mCurrent ?? (mCurrent = mManager.BeginTransaction())).Add(container.Id, f);
            return f;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            // Removed fragments keep no state: unlike the support library's
            // FragmentStatePagerAdapter, this one saves no Fragment.SavedState, so a page that
            // comes back is a fresh fragment from GetItem.
            if (objectValue is Fragment f) (mCurrent ?? (mCurrent = mManager.BeginTransaction())).Remove(f);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            var t = mCurrent;
            mCurrent = null;
            t?.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue) { return ((Fragment)objectValue).View == view; }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        internal ViewPager mPager;

        protected PagerAdapter() { }

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) { throw new NotSupportedException("Required method instantiateItem was not overridden"); }
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue) { throw new NotSupportedException("Required method destroyItem was not overridden"); }
        public virtual int GetItemPosition(Java.Lang.Object objectValue) { return PositionUnchanged; }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void NotifyDataSetChanged() { mPager?.Populate(true); }
    }

    /// <summary>Shows one page, the selected one: its item is instantiated on the next UI pass and the previous one destroyed.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter mAdapter;
        int mCurrent;
        int mPagePosition = -1;
        Java.Lang.Object mPage;
        bool mPosted, mCheckPositions;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get { return mAdapter; }
            set
            {
                if (mAdapter != null)
                {
                    if (mPage != null) { mAdapter.DestroyItem(this, mPagePosition, mPage); mAdapter.FinishUpdate(this); }
                    mAdapter.mPager = null;
                }
                mPage = null; mPagePosition = -1; mCurrent = 0;
                mAdapter = value;
                if (value != null) { value.mPager = this; Populate(false); }
            }
        }

        public int CurrentItem { get { return mCurrent; } set { SetCurrentItem(value, true); } }
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>
        /// smoothScroll is ignored and the page switches with no animation; PageSelected fires at
        /// once, and the page itself is built on a later main-looper pass.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (mAdapter == null || mAdapter.Count <= 0) return;
            item = Math.Max(0, Math.Min(mAdapter.Count - 1, item));
            if (item == mCurrent) return;
            mCurrent = item;
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            Populate(false);
        }

        internal void Populate(bool checkPositions)
        {
            lock (this)
            {
                mCheckPositions |= checkPositions;
                if (mPosted) return;
                mPosted = true;
            }
            Looper.MainLooper.Post(DoPopulate);
        }

        void DoPopulate()
        {
            bool check;
            lock (this) { mPosted = false; check = mCheckPositions; mCheckPositions = false; }
            if (mAdapter == null) return;
            int count = mAdapter.Count;
            if (mCurrent >= count) mCurrent = Math.Max(0, count - 1);
            bool keep = mPage != null && mPagePosition == mCurrent && !(check && mAdapter.GetItemPosition(mPage) == PagerAdapter.PositionNone);
            if (keep || count == 0 && mPage == null) return;
            if (mPage != null) mAdapter.DestroyItem(this, mPagePosition, mPage);
            mPage = null; mPagePosition = -1;
            // Only the current page exists; Android's ViewPager also keeps the neighbouring pages
            // instantiated, one on each side by default.
            if (count > 0) { mPage = mAdapter.InstantiateItem(this, mCurrent); mPagePosition = mCurrent; }
            mAdapter.FinishUpdate(this);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar mActionBar;
        public AppCompatActivity() { }
        public ActionBar SupportActionBar { get { return mActionBar ?? (mActionBar = new ActionBar(this, null)); } }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { mActionBar = new ActionBar(this, toolbar); }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal readonly Android.Support.V7.Widget.Toolbar mToolbar;
        readonly Activity mActivity;
        string mTitle;

        internal ActionBar(Activity activity, Android.Support.V7.Widget.Toolbar toolbar) { mActivity = activity; mToolbar = toolbar; }
        public string Title
        {
            get { return mToolbar != null ? mToolbar.Title : mTitle; }
            set { if (mToolbar != null) mToolbar.Title = value; else mTitle = value; }
        }
        public void SetTitle(int resId) { Title = mActivity.GetString(resId); }
        /// <summary>
        /// Empty body: no up arrow is shown and the flag is not kept, unlike the support library's
        /// ActionBar.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog mDialog;
            public Builder(Context context) { mDialog = new AlertDialog(context); }
            string Text(int id) { return mDialog.Context.GetString(id); }
            public Builder SetTitle(int titleId) { return SetTitle(Text(titleId)); }
            public Builder SetTitle(string title) { mDialog.mTitle = title; return this; }
            public Builder SetMessage(int messageId) { return SetMessage(Text(messageId)); }
            public Builder SetMessage(string message) { mDialog.mMessage = message; return this; }
            public Builder SetCancelable(bool cancelable) { mDialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetPositiveButton(Text(textId), handler); }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { mDialog.mButtons[DialogInterface.ButtonPositive] = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNegativeButton(Text(textId), handler); }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { mDialog.mButtons[DialogInterface.ButtonNegative] = (text, handler); return this; }
            public AlertDialog Show() { mDialog.Show(); return mDialog; }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        /// <summary>
        /// The title attribute of the layout element is not read, so Title stays null until it is
        /// set, unlike the support Toolbar, which takes it from app:title.
        /// </summary>
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public void SetTitle(int resId) { Title = Context.GetString(resId); }
    }

    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>A layout around one EditText, with a floating hint and an error text.</summary>
    public class TextInputLayout : LinearLayout
    {
        string mHint;

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { mHint = ResourceTable.Resolve((attrs as XmlAttributeSet)?.Get("hint")); }

        public EditText EditText { get; private set; }
        public string Hint { get { return mHint; } set { mHint = value; } }
        public string Error { get; set; }

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is EditText e && EditText == null)
            {
                EditText = e;
                if (mHint == null) { mHint = e.Hint; e.Hint = null; }
            }
        }
    }
}
