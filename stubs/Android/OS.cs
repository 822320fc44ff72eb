// Stands in for Android.OS of Xamarin.Android: bundles, the UI looper and its handlers, build values, storage folders.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> mMap = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { PutAll(b); }
        public bool ContainsKey(string key) { return mMap.ContainsKey(key); }
        public bool IsEmpty { get { return mMap.Count == 0; } }
        public void Remove(string key) { mMap.Remove(key); }
        public void PutAll(Bundle b) { if (b != null) foreach (var kv in b.mMap) mMap[kv.Key] = kv.Value; }
        internal object Value(string key) { mMap.TryGetValue(key, out var v); return v; }
        internal T Typed<T>(string key, T defaultValue) { return mMap.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }
        public void PutString(string key, string value) { mMap[key] = value; }
    }

    public interface IParcelable : IJavaObject { }

    public interface IBinder : IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
    }

    /// <summary>A message loop on its own thread; the device's UI thread is the main looper.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        class Item { public long Due, Seq; public Action Action; public object Token; }
        readonly List<Item> mQueue = new List<Item>();
        long mSeq;
        int mRunning;
        internal readonly Thread Thread;
        [ThreadStatic] static Looper sCurrent;
        static Looper sMain;

        /// <summary>Raised (on the looper thread) when posted work throws; the app would crash here.</summary>
        internal static event Action<System.Exception> Crash;

        Looper()
        {
            // The main looper runs on a background thread started here, unlike Android, where the
            // looping thread is the process's own main thread.
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public static Looper MainLooper
        {
            get { lock (typeof(Looper)) return sMain ?? (sMain = new Looper()); }
        }

        public static Looper MyLooper() { return sCurrent; }
        internal bool IsCurrentThread { get { return Thread.CurrentThread == Thread; } }

        internal void Post(Action action, long delayMillis = 0, object token = null)
        {
            lock (mQueue)
            {
                mQueue.Add(new Item { Due = System.Environment.TickCount64 + Math.Max(0, delayMillis), Seq = mSeq++, Action = action, Token = token ?? action });
                Monitor.PulseAll(mQueue);
            }
        }

        internal void Remove(object token)
        {
            lock (mQueue) mQueue.RemoveAll(i => Equals(i.Token, token));
        }

        /// <summary>True when nothing runs and nothing is due within the horizon.</summary>
        internal bool IsIdle(long horizonMillis)
        {
            lock (mQueue)
            {
                if (mRunning > 0) return false;
                long limit = System.Environment.TickCount64 + horizonMillis;
                foreach (var i in mQueue) if (i.Due <= limit) return false;
                return true;
            }
        }

        /// <summary>Runs the action on this looper and waits for it; exceptions come back to the caller.</summary>
        internal void Invoke(Action action)
        {
            if (IsCurrentThread) { action(); return; }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (System.Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        void Loop()
        {
            sCurrent = this;
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            while (true)
            {
                Item next = null;
                lock (mQueue)
                {
                    while (next == null)
                    {
                        long now = System.Environment.TickCount64;
                        Item first = null;
                        foreach (var i in mQueue)
                            if (first == null || i.Due < first.Due || (i.Due == first.Due && i.Seq < first.Seq)) first = i;
                        if (first != null && first.Due <= now) { next = first; mQueue.Remove(first); mRunning++; }
                        else Monitor.Wait(mQueue, first == null ? 1000 : (int)Math.Min(1000, first.Due - now));
                    }
                }
                try { next.Action(); }
                catch (System.Exception e)
                {
                    if (Crash != null) Crash(e); else Console.Error.WriteLine(e);
                }
                finally { lock (mQueue) mRunning--; }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper mLooper;
            public LooperContext(Looper looper) { mLooper = looper; }
            public override void Post(SendOrPostCallback d, object state) { mLooper.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { mLooper.Invoke(() => d(state)); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper mLooper;
        /// <summary>
        /// With no looper on the calling thread this falls back to the main looper, unlike Android,
        /// whose parameterless Handler constructor throws on a thread that has no looper.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { mLooper = looper; }
        public bool Post(Action action) { mLooper.Post(action, 0, new Token(this, action)); return true; }
        public bool PostDelayed(Action action, long delayMillis) { mLooper.Post(action, delayMillis, new Token(this, action)); return true; }
        public void RemoveCallbacks(Action action) { mLooper.Remove(new Token(this, action)); }
        /// <summary>
        /// The token argument is ignored, so every callback this handler posted is removed; Android
        /// does that only for a null token and otherwise removes only the messages carrying that
        /// token.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { mLooper.Remove(new Token(this, null)); }

        sealed class Token
        {
            readonly Handler mHandler; readonly Action mAction;
            public Token(Handler h, Action a) { mHandler = h; mAction = a; }
            public override bool Equals(object obj) { return obj is Token t && t.mHandler == mHandler && (t.mAction == null || mAction == null || t.mAction == mAction); }
            public override int GetHashCode() { return mHandler.GetHashCode(); }
        }
    }


    public static class Build
    {
        public static string Manufacturer { get; set; } = "Generic";
        public static string Model { get; set; } = "Generic Phone";

        public static class VERSION
        {
            public static string Release { get; set; } = "9";
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static string DirectoryDownloads { get; } = "Download";
        /// <summary>
        /// Always reports mounted, unlike Android, where the value follows the actual state of the
        /// storage.
        /// </summary>
        public static string ExternalStorageState { get { return MediaMounted; } }
        public static Java.IO.File ExternalStorageDirectory { get { return AndroidHost.Device.Folder("sdcard"); } }
    }

    public static class StrictMode
    {
        /// <summary>
        /// Empty body: the policy is ignored, unlike Android, where it takes effect for the whole
        /// process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() { return new VmPolicy(); }
            }
        }

    }
}

