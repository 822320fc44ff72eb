// Stands in for Android.App of Xamarin.Android: activities, the application, services, dialogs and the manifest attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public class Application : ContextWrapper
    {
        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public static Context Context { get { return Device.App; } }
        public virtual void OnCreate() { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
    }

    public class Activity : ContextThemeWrapper
    {
        internal enum Stage { New, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal Stage mStage;
        internal Activity mCaller;
        internal int mRequestCode = -1;
        internal Result mResultCode = Result.Canceled;
        internal Intent mResultData;
        internal bool mFinishing;
        internal Menu mOptionsMenu;
        internal bool mMenuPosted;
        internal readonly List<(int Code, Result Result, Intent Data)> mPendingResults = new List<(int, Result, Intent)>();
        internal readonly DecorView mDecor;

        public Activity() { mDecor = new DecorView(this); }

        public Intent Intent { get; set; }
        public Application Application { get { return Device.App; } }
        public MenuInflater MenuInflater { get { return new MenuInflater(this); } }
        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }
        public View CurrentFocus { get { return mDecor.FindFocus(); } }

        /// <summary>
        /// These lifecycle callbacks are empty and nothing checks them. On Android, an override of
        /// OnCreate, OnResume, OnPause, OnStop or OnDestroy that skips the base call fails with
        /// SuperNotCalledException, which this stub never raises.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }
        public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
        public virtual void InvalidateOptionsMenu() { Device.InvalidateMenu(this); }

        internal void PerformCreate(Bundle b) { OnCreate(b); }
        internal void PerformResume() { OnResume(); }
        internal void PerformPause() { OnPause(); }
        internal void PerformStop() { OnStop(); }
        internal void PerformDestroy() { OnDestroy(); }
        internal void PerformNewIntent(Intent intent) { OnNewIntent(intent); }
        internal virtual void PerformActivityResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }
        internal virtual void DispatchState(int state) { }
        internal virtual void AddFragmentMenus(Menu menu, MenuInflater inflater) { }
        internal virtual bool FragmentItemSelected(IMenuItem item) { return false; }

        public virtual void SetContentView(int layoutResID)
        {
            mDecor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, mDecor, true);
        }

        public View FindViewById(int id) { return mDecor.FindViewById(id); }
        public T FindViewById<T>(int id) where T : View { return (T)mDecor.FindViewById(id); }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action(); else Looper.MainLooper.Post(action);
        }

        public virtual void Finish() { Device.Finish(this); }
        public void SetResult(Result resultCode) { SetResult(resultCode, null); }
        public void SetResult(Result resultCode, Intent data) { mResultCode = resultCode; mResultData = data; }
        public virtual void StartActivityForResult(Intent intent, int requestCode) { Device.StartActivity(intent, this, requestCode); }
    }

    /// <summary>The window root an activity's content goes into.</summary>
    internal sealed class DecorView : FrameLayout
    {
        internal DecorView(Context context) : base(context) { Id = Android.Resource.Id.Content; }
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
    }

    /// <summary>A dialog; shown ones are held by the device until a button is pressed or it is dismissed.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal string mTitle;
        internal string mMessage;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> mButtons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        internal bool Cancelable { get; private set; } = true;

        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public void SetCancelable(bool flag) { Cancelable = flag; }

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Device.DialogShown(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Device.DialogGone(this);
        }

        /// <summary>
        /// Cancel only dismisses here; Android's Dialog.Cancel also calls any cancel listener
        /// first.
        /// </summary>
        public virtual void Cancel() { Dismiss(); }

        /// <summary>The device presses a button: its handler runs, then the dialog goes.</summary>
        internal bool Press(int which)
        {
            if (!mButtons.TryGetValue(which, out var button)) return false;
            button.Handler?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
            return true;
        }

        public virtual string Describe()
        {
            var parts = new List<string>();
            if (mTitle != null) parts.Add("title: " + mTitle);
            if (mMessage != null) parts.Add("message: " + mMessage);
            foreach (var b in mButtons) parts.Add((b.Key == DialogInterface.ButtonPositive ? "positive" : "negative") + ": " + b.Value.Text);
            return string.Join("\n", parts);
        }
    }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public override string Describe() { return "progress"; }
    }
}

namespace Android
{
    public sealed partial class Resource
    {
        public sealed partial class Id
        {
            public const int Home = 16908332, Content = 16908290;
        }

        public sealed partial class String
        {
            public const int Ok = 17039370;
        }
    }
}
