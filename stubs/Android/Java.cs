// Stands in for Xamarin.Android's Java bindings (Java.Lang, Java.IO, Java.Util, Java.Interop) and Android.Runtime.
using System;
using System.IO;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
    public interface IJavaObject : IDisposable { }
    [AttributeUsage(AttributeTargets.All)] public class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// This stub does a plain C# cast, which throws InvalidCastException unless the instance
        /// already has that managed type, unlike Xamarin.Android, which can cast across the Java
        /// object.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject { return (TResult)instance; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string value) { return value == null ? null : new String(value); }
        public static explicit operator string(Object value) { return value?.ToString(); }
        public static implicit operator Object(int value) { return new Boxed(value); }
        public static explicit operator int(Object value) { return (int)((Boxed)value).Value; }
    }

    class Boxed : Object
    {
        public readonly object Value;
        public Boxed(object value) { Value = value; }
        public override string ToString() { return Value.ToString(); }
        public override bool Equals(object obj) { return obj is Boxed b && Equals(b.Value, Value); }
        public override int GetHashCode() { return Value.GetHashCode(); }
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string mValue;
        public String(string value) { mValue = value ?? string.Empty; }
        public int Length() { return mValue.Length; }
        public override string ToString() { return mValue; }
        public override bool Equals(object obj) { return obj is String s && s.mValue == mValue; }
        public override int GetHashCode() { return mValue.GetHashCode(); }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }


}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) { Language = language.ToLowerInvariant(); Country = country.ToUpperInvariant(); }
        public string Language { get; }
        public string Country { get; }
        public static Locale Default { get; set; } = new Locale("en", "US");
        public override string ToString() { return Country.Length == 0 ? Language : Language + "_" + Country; }
    }
}

namespace Java.Interop
{
    /// <summary>The namespace the app imports; none of its types is called.</summary>
    static class Namespace { }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) : this(parent.Path, child) { }
        public string Path { get; }
        /// <summary>
        /// Path.GetFullPath also collapses "." and "..", unlike Java's getAbsolutePath, which keeps
        /// them.
        /// </summary>
        public string AbsolutePath { get { return System.IO.Path.GetFullPath(Path); } }
        public bool Exists() { return System.IO.File.Exists(Path) || Directory.Exists(Path); }
        /// <summary>
        /// If a regular file is at Path, CreateDirectory throws here, unlike Java's mkdirs, which
        /// returns false.
        /// </summary>
        public bool Mkdirs() { if (Directory.Exists(Path)) return false; Directory.CreateDirectory(Path); return true; }
        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            // A non-empty directory makes Directory.Delete throw IOException here, unlike Java's
            // delete, which returns false.
            if (Directory.Exists(Path)) { Directory.Delete(Path); return true; }
            return false;
        }
        public bool RenameTo(File dest)
        {
            try { System.IO.File.Move(Path, dest.Path, true); return true; }
            catch (System.Exception) { return false; }
        }
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var dir = directory?.Path ?? System.IO.Path.GetTempPath();
            // No minimum prefix length is checked, unlike Java, which throws
            // IllegalArgumentException for a prefix under three characters.
            var path = System.IO.Path.Combine(dir, prefix + Guid.NewGuid().ToString("N").Substring(0, 12) + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return new File(path);
        }
        public override string ToString() { return Path; }
        public override bool Equals(object obj) { return obj is File f && f.AbsolutePath == AbsolutePath; }
        public override int GetHashCode() { return AbsolutePath.GetHashCode(); }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal TextReader mReader;
        public virtual void Close() { mReader.Dispose(); }
    }

    public class InputStreamReader : Reader
    {
        public InputStreamReader(Stream stream) { mReader = new StreamReader(stream); }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader reader) { mReader = reader.mReader; }
        public string ReadLine() { return mReader.ReadLine(); }
    }
}
