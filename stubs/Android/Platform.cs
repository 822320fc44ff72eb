// Stands in for Android.Telephony, Android.Provider, Android.Net, Android.Locations, Android.Media, Android.Animation,
// Android.Webkit, Android.Database, Android.Opengl and Javax.Net.Ssl of Xamarin.Android. What a phone reports
// (SIM, country, Android id, last location) are plain values the device program sets.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Java.Lang;

namespace Android.Telephony
{
    public enum SimState { Ready = 5 }

    public class TelephonyManager : Java.Lang.Object
    {
        public static string DeviceSimCountryIso { get; set; } = "us";
        public static string DeviceNetworkCountryIso { get; set; } = "us";
        /// <summary>
        /// Always Ready, unlike Android, which reports the actual SIM state, such as absent.
        /// </summary>
        public virtual SimState SimState { get { return SimState.Ready; } }
        public virtual string SimCountryIso { get { return DeviceSimCountryIso; } }
        public virtual string NetworkCountryIso { get { return DeviceNetworkCountryIso; } }
    }

    /// <summary>Leaves the typed number as typed (the app reads it back without separators anyway).</summary>
    public class PhoneNumberFormattingTextWatcher : Java.Lang.Object, ITextWatcher
    {
        public void AfterTextChanged(IEditable s) { }
        public void BeforeTextChanged(ICharSequence s, int start, int count, int after) { }
        public void OnTextChanged(ICharSequence s, int start, int before, int count) { }
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public sealed class Secure
        {
            public const string AndroidId = "android_id";
            public static string DeviceAndroidId { get; set; } = "4f3a9c21d7e08b56";
            /// <summary>
            /// The resolver is ignored and every name but android_id gives null, unlike Android,
            /// which looks that setting up.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) { return name == AndroidId ? DeviceAndroidId : null; }
        }
    }

    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
        public sealed class Images
        {
            public sealed class Media
            {
                public static class InterfaceConsts { public const string Data = "_data"; }
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string mText;
        Uri(string text) { mText = text; }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public static Uri FromFile(Java.IO.File file) { return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri); }
        public string Scheme { get { int i = mText.IndexOf(':'); return i > 0 ? mText.Substring(0, i) : null; } }
        public string Path { get { return System.Uri.TryCreate(mText, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : mText; } }
        public override string ToString() { return mText; }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        /// <summary>
        /// The provider is dropped, unlike Android's Location, which keeps it for its Provider
        /// property.
        /// </summary>
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        /// <summary>When the fix was taken, in milliseconds since 1970 (UTC).</summary>
        public long Time { get; set; }
    }

    public enum Availability { }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";
        public static Location DeviceLastKnownLocation { get; set; } = new Location(GpsProvider)
        {
            Latitude = 40.7128, Longitude = -74.006, Accuracy = 20, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        /// <summary>
        /// Every provider counts as enabled, unlike Android, which reports what the device settings
        /// allow.
        /// </summary>
        public virtual bool IsProviderEnabled(string provider) { return true; }
        /// <summary>
        /// The provider is ignored, so every provider gives the same location, while Android gives
        /// each provider's own last fix or null.
        /// </summary>
        public virtual Location GetLastKnownLocation(string provider) { return DeviceLastKnownLocation; }

        /// <summary>The device's location reaches the listener on the looper's thread (when there is one to report).</summary>
        public virtual void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper)
        {
            var location = GetLastKnownLocation(provider);
            if (location != null) new Handler(looper).Post(() => listener.OnLocationChanged(location));
        }
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        public class ErrorEventArgs : EventArgs { }
    }
}

namespace Android.Animation
{
    /// <summary>Nothing moves: a started animation ends at once.</summary>
    public abstract class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;
        public virtual Animator SetDuration(long duration) { return this; }
        public virtual void Start() { AnimationEnd?.Invoke(this, EventArgs.Empty); }
    }

    public class ValueAnimator : Animator { }

    public sealed class PropertyValuesHolder : Java.Lang.Object
    {
        public static PropertyValuesHolder OfFloat(string propertyName, params float[] values) { return new PropertyValuesHolder(); }
    }

    public sealed class ObjectAnimator : ValueAnimator
    {
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) { return new ObjectAnimator(); }
        public static ObjectAnimator OfPropertyValuesHolder(Java.Lang.Object target, params PropertyValuesHolder[] values) { return new ObjectAnimator(); }
    }

    public sealed class AnimatorSet : Animator
    {
        public Builder Play(Animator anim) { return new Builder(); }
        public class Builder : Java.Lang.Object
        {
            public Builder After(long delay) { return this; }
            public Builder After(Animator anim) { return this; }
        }
    }
}

namespace Android.Webkit
{
    /// <summary>The namespace the app imports; none of its types is called.</summary>
    static class Namespace { }
}

namespace Android.Opengl
{
    /// <summary>The namespace the app imports; none of its types is called.</summary>
    static class Namespace { }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows given in memory (what a content provider of the device answers).</summary>
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] mColumns;
        readonly List<object[]> mRows = new List<object[]>();
        int mPosition = -1;
        public MatrixCursor(string[] columnNames) { mColumns = columnNames; }
        public void AddRow(params object[] columnValues) { mRows.Add(columnValues); }
        public bool MoveToFirst() { mPosition = 0; return mRows.Count > 0; }
        public int GetColumnIndex(string columnName) { return Array.IndexOf(mColumns, columnName); }
        /// <summary>
        /// No position check: before MoveToFirst, or on an empty cursor, this throws
        /// ArgumentOutOfRangeException, unlike Android's MatrixCursor, which throws
        /// CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) { return mRows[mPosition][columnIndex]?.ToString(); }
        public void Close() { }
    }
}

namespace Javax.Net.Ssl
{
    public interface ISSLSession : IJavaObject { }
    public interface IHostnameVerifier : IJavaObject { bool Verify(string hostname, ISSLSession session); }

    public abstract class HttpsURLConnection : Java.Lang.Object
    {
        public static IHostnameVerifier DefaultHostnameVerifier { get; set; }
    }
}
