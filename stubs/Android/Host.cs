// Stands in for the Android system around the app (activity manager, window manager, broadcasts, services, the
// other apps a phone has): it boots the app as Android does, and the device program and the tests drive it
// through the public calls of Device, the way a person uses a phone.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    /// <summary>
    /// Plays the Android system on one main looper: activities sit on one stack whose lifecycle
    /// calls Device makes itself, and implicit intents are answered at once inside the process
    /// instead of by other apps. Receivers, services and system services live in static tables.
    /// Starts, finishes, binds and broadcast deliveries are posted to that looper, so they run
    /// after the current UI work.
    /// </summary>
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace AndroidHost
{
    /// <summary>Something a person cannot do on the screen as it is (no such view, nothing to press).</summary>
    public class DeviceException : System.Exception
    {
        public DeviceException(string message) : base(message) { }
    }

    public static class Device
    {
        static readonly List<Activity> sStack = new List<Activity>();
        static readonly List<Dialog> sDialogs = new List<Dialog>();
        static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> sReceivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static readonly Dictionary<System.Type, Service> sServices = new Dictionary<System.Type, Service>();
        static readonly Dictionary<IServiceConnection, Service> sConnections = new Dictionary<IServiceConnection, Service>();
        static readonly HashSet<Service> sStarted = new HashSet<Service>();
        static readonly Dictionary<string, Java.Lang.Object> sSystemServices = new Dictionary<string, Java.Lang.Object>();
        static readonly Dictionary<string, string> sContent = new Dictionary<string, string>();
        static HttpWatch sHttp;
        /// <summary>Pool threads the host program itself keeps busy (a test runner's): counted before the app starts, and the fewest seen since.</summary>
        static int sHostBusy;

        /// <summary>A small PNG the camera and the gallery hand back.</summary>
        static readonly byte[] sPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>The folder the app's data lives in (its HOME, shared preferences, files, databases).</summary>
        public static string DataFolder { get; private set; }
        /// <summary>The app's assembly: the one whose classes carry [Application] and [Activity].</summary>
        public static Assembly AppAssembly { get; set; }
        public static string AppFolder { get { return Path.GetDirectoryName(AppAssembly.Location); } }
        public static Application App { get; private set; }
        public static string PackageName { get; set; }
        /// <summary>Prints log lines (Android.Util.Log) too.</summary>
        public static bool PrintLogcat { get; set; }
        /// <summary>Raised for each line the device prints (toasts, dialogs, other apps, crashes).</summary>
        public static event Action<string> Printed;

        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Intent> OtherApps = new List<Intent>();
        public static readonly List<System.Exception> Crashes = new List<System.Exception>();

        public static Activity Current { get { return Ui(() => sStack.LastOrDefault()); } }
        /// <summary>The alert on screen (progress dialogs aside), or null.</summary>
        public static Dialog Dialog { get { return Ui(() => sDialogs.LastOrDefault(d => !(d is ProgressDialog))); } }

        // ---- booting ----

        /// <summary>Creates the [Application] class and calls its OnCreate, as Android does when the app's process starts.</summary>
        public static void Boot(string dataFolder = null, Assembly app = null)
        {
            if (App != null) return;
            DataFolder = Path.GetFullPath(dataFolder ?? System.Environment.GetEnvironmentVariable("RALVIDOR_DEVICE_DATA") ?? Path.Combine(Path.GetTempPath(), "ralvidor-device"));
            Directory.CreateDirectory(DataFolder);
            System.Environment.SetEnvironmentVariable("HOME", DataFolder);
            // The app's personal folder (its database) exists on a phone; here it is HOME/Documents.
            Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify));
            AppAssembly = app ?? AppAssembly ?? FindApp();
            var appType = AppAssembly.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            PackageName = PackageName ?? PackageOf(appType);
            sHttp = sHttp ?? new HttpWatch();
            Looper.Crash += Crashed;
            sHostBusy = BusyPoolThreads() - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
            Ui(() =>
            {
                App = (Application)Activator.CreateInstance(appType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                App.OnCreate();
            });
        }

        static Assembly FindApp()
        {
            try { return Assembly.Load(new AssemblyName("RalviDorDroid2015")); }
            catch (FileNotFoundException)
            {
                bool isApp(Assembly a) { try { return a.GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>() != null); } catch (ReflectionTypeLoadException) { return false; } }
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(isApp) ?? throw new DeviceException("no app assembly: reference RalviDorDroid2015 or pass it to Boot");
            }
        }

        /// <summary>The app's package: its [Application] class's Java name without the class.</summary>
        static string PackageOf(System.Type appType)
        {
            var name = appType.GetCustomAttribute<ApplicationAttribute>()?.Name ?? appType.FullName;
            return name.Contains('.') ? name.Substring(0, name.LastIndexOf('.')) : name;
        }

        /// <summary>Starts the activity marked MainLauncher = true, as the launcher icon does (a new task).</summary>
        public static void Launch()
        {
            var main = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new DeviceException("no activity is marked MainLauncher = true");
            // Launching always clears the task and recreates the main activity; on a phone the
            // launcher brings a running task back to the front as it was.
            StartActivity(new Intent(App, main).AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask), App, -1);
        }

        internal static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(DataFolder, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        // ---- what a person does ----

        public static T Ui<T>(Func<T> f) { T r = default(T); Ui(() => { r = f(); }); return r; }

        /// <summary>Runs on the UI thread; what the app throws there is a crash (recorded, printed, and thrown to the caller).</summary>
        public static void Ui(Action a)
        {
            try { Looper.MainLooper.Invoke(a); }
            catch (System.Exception e) when (!(e is DeviceException)) { Crashed(e); throw; }
        }

        static void Crashed(System.Exception e)
        {
            lock (Crashes) Crashes.Add(e);
            Print("crash: " + e);
        }

        /// <summary>Waits until the UI queue is idle and no request or background work is running (longer while a progress dialog shows).</summary>
        public static bool Wait(int timeoutMillis = 30000)
        {
            var clock = Stopwatch.StartNew();
            long quietSince = -1;
            int self = Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            while (clock.ElapsedMilliseconds < timeoutMillis)
            {
                Thread.Sleep(20);
                int busy = BusyPoolThreads() - self;
                sHostBusy = Math.Min(sHostBusy, busy);
                bool idle = Looper.MainLooper.IsIdle(2500) && HttpWatch.InFlight == 0 && ThreadPool.PendingWorkItemCount == 0 && busy <= sHostBusy;
                if (!idle) { quietSince = -1; continue; }
                if (quietSince < 0) quietSince = clock.ElapsedMilliseconds;
                bool progress;
                lock (sDialogs) progress = sDialogs.Any(d => d is ProgressDialog);
                if (clock.ElapsedMilliseconds - quietSince >= (progress ? 1500 : 200)) return true;
            }
            return false;
        }

        static int BusyPoolThreads()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available;
        }

        /// <summary>A view on screen by its id name ("login_button"), else by the text it shows; "name#2" is the third such view (rows of a list).</summary>
        public static View Find(string id) { return Ui(() => FindView(id)); }
        public static T Find<T>(string id) where T : View { return (T)Find(id); }

        /// <summary>The text a view shows (a text input layout's: its edit text's).</summary>
        public static string Text(string id)
        {
            return Ui(() =>
            {
                var v = FindView(id);
                return v is Android.Support.Design.Widget.TextInputLayout til ? til.EditText?.Text : (v as TextView)?.Text ?? throw new DeviceException(id + " shows no text");
            });
        }

        public static void Tap(string id)
        {
            Ui(() =>
            {
                var v = FindView(id);
                if (!v.Enabled) throw new DeviceException(id + " is disabled");
                for (var target = v; target != null; target = target.mParent)
                {
                    if (target.mParent is AdapterView list && !(target is AdapterView)) { list.TapRow(list.IndexOfChild(target)); return; }
                    if (target.HasClickHandler || target.Clickable || target is Button || target is ImageButton) { target.DispatchTap(); return; }
                    if (target is TextView t && t.TapLink()) return;
                }
                v.DispatchTap();
            });
        }

        /// <summary>Types into an edit text (replacing its text); on a rating or seek bar, sets the stars or progress.</summary>
        public static void Type(string id, string text)
        {
            Ui(() =>
            {
                var v = FindView(id);
                if (v is RatingBar r) { r.Rating = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture); return; }
                if (v is SeekBar s) { s.Progress = int.Parse(text); return; }
                var edit = v is Android.Support.Design.Widget.TextInputLayout til ? til.EditText : v as EditText;
                if (edit == null) throw new DeviceException(id + " takes no typing");
                if (!edit.Enabled) throw new DeviceException(id + " is disabled");
                edit.RequestFocus();
                edit.Text = text;
            });
        }

        public static void Item(string listId, int position)
        {
            Ui(() =>
            {
                var list = FindView(listId) as AdapterView ?? throw new DeviceException(listId + " is no list");
                list.RebuildIfPending();
                if (position < 0 || position >= list.ChildCount) throw new DeviceException(listId + " has " + list.ChildCount + " rows");
                list.TapRow(position);
            });
        }

        public static void Scroll(string listId)
        {
            Ui(() => (FindView(listId) as AbsListView ?? throw new DeviceException(listId + " is no list")).ScrollToEnd());
        }

        /// <summary>Presses an options menu item by id name; "home" is the toolbar's up button.</summary>
        public static void Menu(string id)
        {
            Ui(() =>
            {
                var a = Top ?? throw new DeviceException("the app is closed");
                BuildMenu(a);
                bool home = id == "home" || id == "up";
                var item = home ? new Android.Views.MenuItem { mId = Android.Resource.Id.Home }
                    : a.mOptionsMenu?.mItems.FirstOrDefault(i => Named(i, id));
                if (item != null)
                {
                    if (!a.OnOptionsItemSelected(item)) a.FragmentItemSelected(item);
                    return;
                }
                throw new DeviceException("no menu item " + id);
            });
        }

        static bool Named(Android.Views.MenuItem i, string id) { return i.mIdName == id || ResourceTable.NameOf(i.mId) == id || i.mId.ToString() == id; }

        /// <summary>Presses the open alert's positive or negative button.</summary>
        public static void Press(bool positive)
        {
            Ui(() =>
            {
                var d = sDialogs.LastOrDefault(x => !(x is ProgressDialog)) ?? throw new DeviceException("no dialog is open");
                if (!d.Press(positive ? DialogInterface.ButtonPositive : DialogInterface.ButtonNegative))
                    throw new DeviceException("the dialog has no " + (positive ? "positive" : "negative") + " button");
            });
        }

        /// <summary>The back key: an open dialog is cancelled, else the activity handles it.</summary>
        public static void Back()
        {
            Ui(() =>
            {
                var d = sDialogs.LastOrDefault();
                if (d != null) { if (d.Cancelable) d.Cancel(); return; }
                (Top ?? throw new DeviceException("the app is closed")).OnBackPressed();
            });
        }

        /// <summary>What the screen shows: the activity, its title and menu, the views with ids, texts and state, an open dialog.</summary>
        public static string Show()
        {
            return Ui(() =>
            {
                var a = Top;
                if (a == null) return "(the app is closed)";
                BuildMenu(a);
                var sb = new StringBuilder();
                string title = (a as AppCompatActivity)?.SupportActionBar.Title ?? a.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                sb.Append("activity: ").Append(a.GetType().Name);
                if (title != null) sb.Append("  title: ").Append(Quote(title));
                sb.AppendLine();
                var items = a.mOptionsMenu?.mItems;
                if (items != null && items.Count > 0)
                    sb.Append("menu: ").AppendLine(string.Join(", ", items.Select(i => (i.mIdName ?? ResourceTable.NameOf(i.mId) ?? i.mId.ToString()) + " " + Quote(i.mTitle))));
                Tree(sb, a.mDecor, 0);
                foreach (var d in sDialogs)
                {
                    sb.Append("dialog: ").AppendLine(d.Describe().Replace("\n", "\n  "));
                }
                return sb.ToString().TrimEnd();
            });
        }

        static string Quote(string s) { return s == null ? "\"\"" : "\"" + s.Replace("\n", "\\n") + "\""; }

        static void Tree(StringBuilder sb, View v, int depth)
        {
            if (!(v is Android.App.DecorView))
            {
                sb.Append(' ', depth * 2).Append(v.GetType().Name);
                var id = IdName(v);
                if (id != null) sb.Append(" #").Append(id);
                switch (v)
                {
                    case Android.Support.Design.Widget.TextInputLayout til:
                        if (til.Hint != null) sb.Append(" hint=").Append(Quote(til.Hint));
                        if (!string.IsNullOrEmpty(til.Error)) sb.Append(" error=").Append(Quote(til.Error));
                        break;
                    case TextView t:
                        if (t.Text.Length > 0 || t.Hint == null) sb.Append(' ').Append(Quote(t.Text));
                        if (t.Hint != null) sb.Append(" hint=").Append(Quote(t.Hint));
                        if (!string.IsNullOrEmpty(t.Error)) sb.Append(" error=").Append(Quote(t.Error));
                        if (t is CompoundButton c) sb.Append(c.Checked ? " checked" : " unchecked");
                        break;
                    case ImageView i:
                        var img = i.ImageResource != 0 ? ResourceTable.NameOf(i.ImageResource) : i.ImageUri?.ToString();
                        if (img != null) sb.Append(" image=").Append(img);
                        break;
                    case RatingBar r: sb.Append(" rating=").Append(r.Rating); break;
                    case SeekBar s: sb.Append(" progress=").Append(s.Progress); break;
                    case Android.Support.V7.Widget.Toolbar bar: if (bar.Title != null) sb.Append(" title=").Append(Quote(bar.Title)); break;
                    case Android.Support.V4.View.ViewPager pager: sb.Append(" page=").Append(pager.CurrentItem); break;
                }
                if (v.Selected) sb.Append(" selected");
                if (!v.Enabled) sb.Append(" disabled");
                if (v.Visibility != ViewStates.Visible) { sb.AppendLine(v.Visibility == ViewStates.Gone ? " gone" : " invisible"); return; }
                sb.AppendLine();
                depth++;
            }
            if (v is ViewGroup g) foreach (var c in g.Children) Tree(sb, c, depth);
        }

        static string IdName(View v) { return v.mIdName ?? (v.Id > 0 ? ResourceTable.NameOf(v.Id) : null); }

        static IEnumerable<View> All(View root)
        {
            yield return root;
            if (root is ViewGroup g) foreach (var c in g.Children.ToArray()) foreach (var v in All(c)) yield return v;
        }

        static IEnumerable<View> Shown(Activity a)
        {
            return All(a.mDecor).Where(v => v.IsShown);
        }

        static View FindView(string id)
        {
            var a = Top ?? throw new DeviceException("the app is closed");
            foreach (var list in Shown(a).OfType<AdapterView>().ToArray()) list.RebuildIfPending();
            int index = 0, hash = id.LastIndexOf('#');
            if (hash > 0 && int.TryParse(id.Substring(hash + 1), out index)) id = id.Substring(0, hash);
            var found = Shown(a).Where(v => IdName(v) == id).ToList();
            if (found.Count == 0) found = Shown(a).Where(v => v is TextView t && t.Text == id).ToList();
            if (found.Count == 0)
                throw new DeviceException(All(a.mDecor).Any(v => IdName(v) == id) ? id + " is not shown" : "no view " + id + " on screen");
            if (index >= found.Count) throw new DeviceException("only " + found.Count + " views " + id + " on screen");
            return found[index];
        }

        internal static string TextsOf(View root) { return string.Join(" ", All(root).OfType<TextView>().Select(t => t.Text).Where(t => t.Length > 0)); }

        // ---- output ----

        static void Print(string line)
        {
            Printed?.Invoke(line);
        }

        internal static void ShowToast(string text)
        {
            lock (Toasts) Toasts.Add(text);
            Print("toast: " + text);
        }

        internal static void Logcat(string line)
        {
            if (PrintLogcat) Print("log: " + line);
        }

        internal static void DialogShown(Dialog d)
        {
            lock (sDialogs) { sDialogs.Remove(d); sDialogs.Add(d); }
            if (!(d is ProgressDialog)) Print("dialog: " + d.Describe().Replace("\n", " | "));
        }

        internal static void DialogGone(Dialog d) { lock (sDialogs) sDialogs.Remove(d); }

        // ---- activities ----

        static Activity Top { get { return sStack.LastOrDefault(); } }

        /// <summary>Asks for an activity to start; it starts on the UI thread after the current work, as on Android.</summary>
        internal static void StartActivity(Intent intent, Context from, int requestCode)
        {
            var caller = from as Activity;
            var type = intent.Component?.Type;
            if (type == null) { OtherApp(intent, caller, requestCode); return; }
            if (!typeof(Activity).IsAssignableFrom(type)) throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
            Looper.MainLooper.Post(() => Launch(type, new Intent(intent), caller, requestCode));
        }

        static void Launch(System.Type type, Intent intent, Activity caller, int requestCode)
        {
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
            var top = Top;
            bool clearTask = intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask);
            Activity existing = null;
            // ClearTop reuses the existing activity and hands it the intent through OnNewIntent
            // even in the default launch mode; Android finishes and recreates it unless SingleTop
            // is also set. The SingleTop flag alone is never checked, so starting the activity
            // that is already on top creates a second one, where Android would deliver OnNewIntent
            // to it.
            if (!clearTask && (mode == Android.Content.PM.LaunchMode.SingleTask || intent.Flags.HasFlag(ActivityFlags.ClearTop)))
                existing = sStack.LastOrDefault(x => x.GetType() == type && !x.mFinishing);
            if (existing != null)
            {
                bool sameTop = existing == top;
                if (!sameTop) Pause(top);
                for (int i = sStack.Count - 1; sStack[i] != existing; i--) { var gone = sStack[i]; sStack.RemoveAt(i); Destroy(gone); }
                Pause(existing);
                existing.PerformNewIntent(intent);
                Front(existing);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            if (requestCode >= 0) { activity.mCaller = caller; activity.mRequestCode = requestCode; }
            var old = sStack.ToArray();
            Pause(top);
            sStack.Add(activity);
            activity.PerformCreate(null);
            activity.mStage = Activity.Stage.Created;
            activity.DispatchState(1);
            Front(activity);
            if (top != null) Stop(top);
            if (clearTask) foreach (var a in old.Reverse()) { sStack.Remove(a); a.mFinishing = true; Destroy(a); }
        }

        internal static void Finish(Activity a)
        {
            a.mFinishing = true;
            Looper.MainLooper.Post(() =>
            {
                int index = sStack.IndexOf(a);
                if (index < 0) return;
                bool wasTop = index == sStack.Count - 1;
                Pause(a);
                sStack.RemoveAt(index);
                if (a.mCaller != null && a.mRequestCode >= 0 && sStack.Contains(a.mCaller))
                    a.mCaller.mPendingResults.Add((a.mRequestCode, a.mResultCode, a.mResultData));
                if (wasTop && Top != null) Front(Top);
                Destroy(a);
                if (sStack.Count == 0) Print("the app is closed");
            });
        }

        static void Pause(Activity a)
        {
            if (a == null || a.mStage != Activity.Stage.Resumed) return;
            a.PerformPause();
            a.DispatchState(3);
            a.mStage = Activity.Stage.Paused;
        }

        static void Stop(Activity a)
        {
            Pause(a);
            if (a.mStage != Activity.Stage.Paused && a.mStage != Activity.Stage.Started) return;
            a.PerformStop();
            a.DispatchState(2);
            a.mStage = Activity.Stage.Stopped;
        }

        static void Destroy(Activity a)
        {
            Stop(a);
            if (a.mStage == Activity.Stage.Destroyed) return;
            a.PerformDestroy();
            a.DispatchState(0);
            a.mStage = Activity.Stage.Destroyed;
            lock (sDialogs) sDialogs.RemoveAll(d => d.Context == a);
        }

        /// <summary>Brings an activity to the front: started again if stopped, pending results delivered, resumed.</summary>
        static void Front(Activity a)
        {
            if (a.mStage == Activity.Stage.Stopped || a.mStage == Activity.Stage.Created)
            {
                a.DispatchState(2);
                a.DispatchState(3);
                a.mStage = Activity.Stage.Started;
            }
            var results = a.mPendingResults.ToArray();
            a.mPendingResults.Clear();
            foreach (var (code, result, data) in results) a.PerformActivityResult(code, result, data);
            if (a.mStage == Activity.Stage.Started || a.mStage == Activity.Stage.Paused)
            {
                a.PerformResume();
                a.DispatchState(4);
                a.mStage = Activity.Stage.Resumed;
                InvalidateMenu(a);
            }
        }

        internal static void InvalidateMenu(Activity a)
        {
            if (a.mMenuPosted) return;
            a.mMenuPosted = true;
            Looper.MainLooper.Post(() => BuildMenu(a));
        }

        static void BuildMenu(Activity a)
        {
            if (!a.mMenuPosted && a.mOptionsMenu != null) return;
            a.mMenuPosted = false;
            if (a.mStage != Activity.Stage.Resumed) return;
            var menu = new Android.Views.Menu();
            var inflater = a.MenuInflater;
            bool show = a.OnCreateOptionsMenu(menu);
            a.AddFragmentMenus(menu, inflater);
            a.mOptionsMenu = show ? menu : new Android.Views.Menu();
        }

        // ---- other apps ----

        internal static bool AnswersIntent(Intent i)
        {
            var a = i.Action;
            return a == Intent.ActionView || a == Intent.ActionSend || a == Intent.ActionSendto || a == Intent.ActionSendMultiple || a == Intent.ActionDial
                || a == Intent.ActionCall || a == Intent.ActionPick || a == Intent.ActionGetContent || a == MediaStore.ActionImageCapture;
        }

        /// <summary>An implicit intent: another app (camera, gallery, browser, dialer, mail, share) answers it; the app is left and comes back.</summary>
        static void OtherApp(Intent intent, Activity caller, int requestCode)
        {
            if (!AnswersIntent(intent)) throw new ActivityNotFoundException("No Activity found to handle " + intent);
            lock (OtherApps) OtherApps.Add(intent);
            Print("other app: " + intent);
            // Only the camera and an image pick give a result; any other action (view, send, dial,
            // call) comes back Canceled with no data at once, and the camera and gallery always
            // hand back the same fixed PNG.
            var result = Result.Canceled;
            Intent data = null;
            if (intent.Action == MediaStore.ActionImageCapture && intent.ExtrasBundle.Value(MediaStore.ExtraOutput) is Android.Net.Uri output)
            {
                File.WriteAllBytes(PathOf(output), sPicture);
                result = Result.Ok;
            }
            else if ((intent.Action == Intent.ActionPick || intent.Action == Intent.ActionGetContent) && (intent.Type ?? intent.DataString ?? "image").Contains("image"))
            {
                var file = Path.Combine(Folder("sdcard/DCIM/Camera").Path, "IMG_" + (sContent.Count + 1) + ".png");
                File.WriteAllBytes(file, sPicture);
                var uri = Android.Net.Uri.Parse("content://media/external/images/media/" + (sContent.Count + 1));
                lock (sContent) sContent[uri.ToString()] = file;
                data = new Intent().SetData(uri);
                result = Result.Ok;
            }
            if (caller == null) return;
            Looper.MainLooper.Post(() =>
            {
                if (!sStack.Contains(caller)) return;
                bool front = caller == Top;
                if (front) Stop(caller);
                if (requestCode >= 0) caller.mPendingResults.Add((requestCode, result, data));
                if (front) Front(caller);
            });
        }

        /// <summary>The file a file:// or content:// uri of the device points at.</summary>
        internal static string PathOf(Android.Net.Uri uri)
        {
            lock (sContent) if (sContent.TryGetValue(uri.ToString(), out var path)) return path;
            if (uri.Scheme == "file" || uri.Scheme == null) return uri.Path;
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        internal static Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection)
        {
            var cursor = new Android.Database.MatrixCursor(projection);
            // There is always exactly one row, and only the data column holds a value (the file
            // path); every other column is null. A null projection fails here, while Android's
            // provider fills each column it has and returns all of them for a null projection.
            cursor.AddRow(projection.Select(c => c == MediaStore.Images.Media.InterfaceConsts.Data ? PathOf(uri) : null).ToArray());
            return cursor;
        }

        // ---- broadcasts ----

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (sReceivers) sReceivers.Add((context, receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (sReceivers)
                if (sReceivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>Delivers on the UI thread to every registered receiver whose filter has the action (if still registered then).</summary>
        internal static void SendBroadcast(Intent intent)
        {
            List<(Context Context, BroadcastReceiver Receiver)> targets;
            lock (sReceivers)
                targets = sReceivers.Where(r => r.Filter.HasAction(intent.Action)).OrderByDescending(r => r.Filter.Priority).Select(r => (r.Context, r.Receiver)).ToList();
            foreach (var (context, receiver) in targets)
                Looper.MainLooper.Post(() =>
                {
                    bool registered;
                    lock (sReceivers) registered = sReceivers.Any(r => r.Receiver == receiver);
                    if (registered) receiver.OnReceive(context, new Intent(intent));
                });
        }

        // ---- services ----

        static Service ServiceFor(Intent intent, bool create)
        {
            var type = intent.Component?.Type ?? throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            if (sServices.TryGetValue(type, out var s) || !create) return s;
            s = sServices[type] = (Service)Activator.CreateInstance(type, true);
            s.OnCreate();
            return s;
        }

        internal static ComponentName StartService(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                // The service gets OnCreate on its first start, but OnStartCommand is never
                // called; Android calls it on every StartService.
                var s = ServiceFor(intent, true);
                sStarted.Add(s);
            });
            return intent.Component;
        }

        /// <summary>A started service stops now, or once its last connection unbinds.</summary>
        internal static bool StopService(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                var s = ServiceFor(intent, false);
                if (s == null || !sStarted.Remove(s)) return;
                if (!sConnections.Values.Contains(s)) DestroyService(s);
            });
            // True is returned whether or not the service was running; Android returns false when
            // there was no service to stop.
            return true;
        }

        static void DestroyService(Service s)
        {
            if (!sServices.Values.Contains(s)) return;
            sServices.Remove(s.GetType());
            s.OnDestroy();
        }

        internal static bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            Looper.MainLooper.Post(() =>
            {
                var s = ServiceFor(intent, flags.HasFlag(Bind.AutoCreate));
                if (s == null) return;
                sConnections[conn] = s;
                // OnBind runs on every bind; Android calls it once per intent and hands the kept
                // binder to later clients.
                var binder = s.OnBind(intent);
                if (binder != null) conn.OnServiceConnected(intent.Component, binder);
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            Looper.MainLooper.Post(() =>
            {
                // An unknown connection is ignored; Android throws IllegalArgumentException for a
                // connection that is not bound. OnUnbind is never called here, where Android calls
                // it when the last client unbinds.
                if (!sConnections.TryGetValue(conn, out var s)) return;
                sConnections.Remove(conn);
                if (sConnections.Values.Contains(s)) return;
                if (!sStarted.Contains(s)) DestroyService(s);
            });
        }

        // ---- system services ----

        /// <summary>The service objects of the device, one each (telephony and location are plain values the device sets).</summary>
        internal static Java.Lang.Object SystemService(Context context, string name)
        {
            lock (sSystemServices)
            {
                if (sSystemServices.TryGetValue(name, out var known)) return known;
                Java.Lang.Object service = name == Context.InputMethodService ? new Android.Views.InputMethods.InputMethodManager()
                    : name == Context.WindowService ? new WindowManager()
                    : name == Context.TelephonyService ? new Android.Telephony.TelephonyManager()
                    : name == Context.LocationService ? (Java.Lang.Object)new Android.Locations.LocationManager() : null;
                return sSystemServices[name] = service;
            }
        }

        sealed class WindowManager : Java.Lang.Object, IWindowManager
        {
            /// <summary>
            /// AddView only sets the layout parameters, and RemoveView does nothing; Android's
            /// window manager shows the view in a window of its own and takes it away again.
            /// </summary>
            public void AddView(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; }
            public void RemoveView(View view) { }
        }

        /// <summary>Counts HTTP requests in flight (the runtime's own request events).</summary>
        sealed class HttpWatch : EventListener
        {
            internal static int InFlight;
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
            }
            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart") Interlocked.Increment(ref InFlight);
                else if (e.EventName == "RequestStop") Interlocked.Decrement(ref InFlight);
            }
        }
    }
}
