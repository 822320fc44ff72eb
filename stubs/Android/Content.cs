// Stands in for Android.Content, Android.Content.PM and Android.Content.Res of Xamarin.Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidHost;

namespace Android.Content
{
    /// <summary>
    /// Context hands out one shared Resources, AssetManager, PackageManager and ContentResolver,
    /// makes its folders under the device's data folder and routes starts, services and broadcasts
    /// to Device rather than to an Android system; preferences are saved as text lines rather than
    /// Android's XML files.
    /// </summary>
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000 }

    [Flags] public enum Bind { AutoCreate = 1 }

    public abstract class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone", LocationService = "location", InputMethodService = "input_method", WindowService = "window";

        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Context ApplicationContext { get { return Device.App; } }
        public virtual Resources Resources { get { return Resources.Instance; } }
        public virtual AssetManager Assets { get { return AssetManager.Instance; } }
        public virtual PackageManager PackageManager { get { return PackageManager.Instance; } }
        public virtual ContentResolver ContentResolver { get { return ContentResolver.Instance; } }
        public virtual Java.IO.File CacheDir { get { return Device.Folder("cache"); } }
        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) { return Device.Folder("app_" + name); }

        public virtual Java.Lang.Object GetSystemService(string name) { return Device.SystemService(this, name); }
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return SharedPreferences.Get(name); }

        public string GetString(int resId) { return Resources.GetString(resId); }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) { return new TypedArray(set, attrs); }

        public virtual void StartActivity(Intent intent) { Device.StartActivity(intent, this, -1); }
        public void StartActivity(Type type) { StartActivity(new Intent(this, type)); }
        public virtual ComponentName StartService(Intent service) { return Device.StartService(service); }
        public virtual bool StopService(Intent service) { return Device.StopService(service); }
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) { return Device.BindService(service, conn, flags); }
        public virtual void UnbindService(IServiceConnection conn) { Device.UnbindService(conn); }
        /// <summary>
        /// RegisterReceiver always returns null here; Android returns the last sticky broadcast
        /// that matches the filter, which is null only when there is none.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Device.RegisterReceiver(this, receiver, filter); return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { Device.UnregisterReceiver(receiver); }
        public virtual void SendBroadcast(Intent intent) { Device.SendBroadcast(intent); }
    }

    public class ContextWrapper : Context
    {
        readonly Context mBase;
        public ContextWrapper() { }
        public ContextWrapper(Context @base) { mBase = @base; }
        public ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        /// <summary>
        /// BaseContext falls back to this wrapper when no base was given, where Android's
        /// getBaseContext returns null for a wrapper that has no base.
        /// </summary>
        public Context BaseContext { get { return mBase ?? this; } }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// ClassName is the .NET full name of the type, and the context is ignored; Android's
        /// ComponentName holds the app's package and the Java class name the type is registered
        /// under.
        /// </summary>
        public ComponentName(Context context, Type type) { ClassName = type.FullName; Type = type; }
        internal Type Type { get; }
        public string ClassName { get; }
        public override string ToString() { return ClassName; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
            ActionSendto = "android.intent.action.SENDTO", ActionDial = "android.intent.action.DIAL",
            ActionCall = "android.intent.action.CALL", ActionPick = "android.intent.action.PICK",
            ActionGetContent = "android.intent.action.GET_CONTENT", ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";

        Bundle mExtras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { SetClass(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component;
            if (o.mExtras != null) mExtras = new Bundle(o.mExtras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString { get { return Data?.ToString(); } }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        internal Bundle ExtrasBundle { get { return mExtras ?? (mExtras = new Bundle()); } }

        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Intent Put(string name, object value) { ExtrasBundle.mMap[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { return Put(name, value); }
        public Intent PutExtra(string name, int value) { return Put(name, value); }
        public Intent PutExtra(string name, long value) { return Put(name, value); }
        public Intent PutExtra(string name, string value) { return Put(name, value); }
        public Intent PutExtra(string name, string[] value) { return Put(name, value); }
        public Intent PutExtra(string name, int[] value) { return Put(name, value); }
        public Intent PutExtra(string name, IParcelable value) { return Put(name, value); }
        public Intent PutExtras(Bundle extras) { ExtrasBundle.PutAll(extras); return this; }

        public bool HasExtra(string name) { return mExtras != null && mExtras.ContainsKey(name); }
        public void RemoveExtra(string name) { mExtras?.Remove(name); }
        T Get<T>(string name, T defaultValue) { return mExtras == null ? defaultValue : mExtras.Typed(name, defaultValue); }
        public string GetStringExtra(string name) { return Get<string>(name, null); }
        public int GetIntExtra(string name, int defaultValue) { return Get(name, defaultValue); }
        public long GetLongExtra(string name, long defaultValue) { return Get(name, defaultValue); }
        public bool GetBooleanExtra(string name, bool defaultValue) { return Get(name, defaultValue); }
        public string[] GetStringArrayExtra(string name) { return Get<string[]>(name, null); }
        public int[] GetIntArrayExtra(string name) { return Get<int[]>(name, null); }

        /// <summary>
        /// Every extra is listed with its value, and cmp is the bare class name; Android prints the
        /// component as package/class and shows extras only as "(has extras)".
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Component != null) parts.Add("cmp=" + Component.ClassName);
            if (mExtras != null && !mExtras.IsEmpty)
                parts.Add("extras={" + string.Join(", ", mExtras.mMap.Select(kv => kv.Key + "=" + Show(kv.Value))) + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }

        static string Show(object value)
        {
            if (value is System.Collections.IEnumerable e && !(value is string))
                return "[" + string.Join(", ", e.Cast<object>()) + "]";
            return value?.ToString() ?? "null";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> mActions = new List<string>();
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) { mActions.Add(action); }
        public bool HasAction(string action) { return mActions.Contains(action); }
        public int Priority { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs { }

    public static class DialogInterface
    {
        public const int ButtonPositive = -1, ButtonNegative = -2;
    }

    public interface ISharedPreferences : IJavaObject
    {
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        void Apply();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    /// <summary>Preferences kept in the device's data folder: a file a name, a "key=type:value" line an entry.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> sAll = new Dictionary<string, SharedPreferences>();
        readonly string mPath;
        readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        internal static SharedPreferences Get(string name)
        {
            lock (sAll)
            {
                var path = Path.Combine(Device.Folder("shared_prefs").Path, name + ".prefs");
                if (!sAll.TryGetValue(path, out var p)) sAll[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        SharedPreferences(string path)
        {
            mPath = path;
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                string key = Unescape(line.Substring(0, eq)), v = line.Substring(eq + 3);
                mValues[key] = line[eq + 1] == 'b' ? bool.Parse(v) : line[eq + 1] == 'i' ? int.Parse(v) : (object)Unescape(v);
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("=", "\\e"); }
        static string Unescape(string s) { return System.Text.RegularExpressions.Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "e" ? "=" : m.Groups[1].Value); }

        void Save()
        {
            File.WriteAllLines(mPath, mValues.Select(kv => Escape(kv.Key) + "=" + (kv.Value is bool ? "b:" : kv.Value is int ? "i:" : "s:") + (kv.Value is string s ? Escape(s) : kv.Value.ToString())));
        }

        T Get<T>(string key, T defValue) { lock (mValues) return mValues.TryGetValue(key, out var v) ? (T)v : defValue; }
        public ISharedPreferencesEditor Edit() { return new Editor(this); }
        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
        public int GetInt(string key, int defValue) { return Get(key, defValue); }
        public string GetString(string key, string defValue) { return Get(key, defValue); }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences mPrefs;
            readonly Dictionary<string, object> mChanges = new Dictionary<string, object>();
            public Editor(SharedPreferences prefs) { mPrefs = prefs; }
            ISharedPreferencesEditor Put(string key, object value) { mChanges[key] = value; return this; }
            /// <summary>
            /// Apply writes the file before it returns, as Commit does; Android's apply updates
            /// memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() { Commit(); }
            public bool Commit()
            {
                lock (mPrefs.mValues)
                {
                    foreach (var kv in mChanges)
                        if (kv.Value == null) mPrefs.mValues.Remove(kv.Key); else mPrefs.mValues[kv.Key] = kv.Value;
                    mPrefs.Save();
                }
                // Commit always returns true here, and a failed write throws from Save instead;
                // Android's commit reports a failed write by returning false.
                return true;
            }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
            public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
            public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
            public ISharedPreferencesEditor Remove(string key) { return Put(key, null); }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        /// <summary>
        /// Only the uri and projection reach the device, and selection, selectionArgs and sortOrder
        /// are ignored; Android hands all of them to the content provider.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) { return Device.Query(uri, projection); }
    }
}

namespace Android.Content.PM
{
    [Flags] public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTask = 2 }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>Only the app itself is installed on the device.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Device.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo();
        }
        public PackageInfo GetPackageInfo(string packageName, int flags) { return GetPackageInfo(packageName, (PackageInfoFlags)flags); }

        /// <summary>The other apps the device answers for: camera, gallery, browser, dialer, mail, share.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // The flags, data and type are ignored, and the single ResolveInfo is empty; on
            // Android the list holds one filled entry for each app that matches.
            return Device.AnswersIntent(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
        }
    }

    public class PackageInfo : Java.Lang.Object { }

    public class ResolveInfo : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
    }


    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public Stream Open(string fileName) { return File.OpenRead(Path.Combine(Device.AppFolder, "Assets", fileName)); }
    }

    /// <summary>The app's resources: ids from its Resource class, values from Resources/values/*.xml.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        static T Value<T>(int id, string kind) where T : class
        {
            return ResourceTable.Value(id, kind) as T ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public string GetString(int id) { return ResourceTable.AndroidString(id) ?? Value<string>(id, "string"); }
        public string[] GetStringArray(int id) { return Value<string[]>(id, "array"); }
        public Java.Lang.ICharSequence[] GetTextArrayFormatted(int id) { return GetStringArray(id).Select(s => (Java.Lang.ICharSequence)new Java.Lang.String(s)).ToArray(); }
        public Android.Graphics.Color GetColor(int id) { return Android.Graphics.Color.ParseColor(Value<string>(id, "color")); }
        public float GetDimension(int id) { return ResourceTable.ParseDimen(Value<string>(id, "dimen")); }
        /// <summary>
        /// Math.Round rounds halves to even and lets small sizes fall to 0 (0.5 gives 0, 2.5 gives
        /// 2, 0.3 gives 0). Android adds 0.5, truncates and makes any nonzero size at least one
        /// pixel (0.5 gives 1, 2.5 gives 3, 0.3 gives 1).
        /// </summary>
        public int GetDimensionPixelSize(int id) { return (int)Math.Round(GetDimension(id)); }
        public string GetResourceTypeName(int id) { return ResourceTable.KindOf(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x")); }

    }

    /// <summary>Attributes of one layout element, read through a styleable's attribute ids.</summary>
    public class TypedArray : Java.Lang.Object
    {
        readonly string[] mValues;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            mValues = new string[attrs?.Length ?? 0];
            var xml = set as XmlAttributeSet;
            for (int i = 0; i < mValues.Length && xml != null; i++)
            {
                var name = ResourceTable.NameOf(attrs[i]);
                if (name != null) mValues[i] = xml.Get(name);
            }
        }

        public string GetString(int index) { return ResourceTable.Resolve(mValues[index]); }
        public void Recycle() { }
    }
}
