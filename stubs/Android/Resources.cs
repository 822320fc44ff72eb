// Stands in for Android's resource system (aapt ids, values and layout inflation) of Xamarin.Android: ids come
// from the app's Resource class, values and layouts from the XML under Resources/ next to the app assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Views
{
    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message, System.Exception inner) : base(message) { InnerCause = inner; }
        public System.Exception InnerCause { get; }
        public override string ToString() { return base.ToString() + (InnerCause == null ? "" : "\n---> " + InnerCause); }
    }
}

namespace Android.Util
{
    /// <summary>The attributes of one layout element.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly XAttribute[] mAttrs;
        internal XmlAttributeSet(XElement element) { mAttrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray(); }

        /// <summary>The android: attribute of that name, else one of another namespace.</summary>
        internal string Get(string name)
        {
            return (mAttrs.FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName == AndroidNs)
                ?? mAttrs.FirstOrDefault(a => a.Name.LocalName == name))?.Value;
        }
    }
}

namespace AndroidHost
{
    /// <summary>The app's resources: ids by reflection over its Resource classes, values from Resources/values/*.xml.</summary>
    internal static class ResourceTable
    {
        static readonly object sLock = new object();
        static Dictionary<int, (string Kind, string Name)> sById;
        static Dictionary<(string, string), int> sByName;
        static Dictionary<(string, string), object> sValues;
        static int sNextId = 0x7e000001;

        static readonly Dictionary<string, string> sKinds = new Dictionary<string, string>
        {
            ["Id"] = "id", ["Layout"] = "layout", ["String"] = "string", ["Array"] = "array", ["Color"] = "color",
            ["Dimension"] = "dimen", ["Drawable"] = "drawable", ["Menu"] = "menu", ["Attribute"] = "attr"
        };

        static void Load()
        {
            if (sById != null) return;
            var byId = new Dictionary<int, (string, string)>();
            var byName = new Dictionary<(string, string), int>();
            foreach (var res in Device.AppAssembly.GetTypes().Where(t => t.Name == "Resource" && t.DeclaringType == null))
                foreach (var nested in res.GetNestedTypes())
                {
                    if (!sKinds.TryGetValue(nested.Name, out var kind)) continue;
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int id = (int)f.GetValue(null);
                        byName[(kind, f.Name)] = id;
                        byId.TryAdd(id, (kind, f.Name));
                    }
                }
            var values = new Dictionary<(string, string), object>();
            // Only the unqualified Resources/values folder is read, so folders such as values-fr
            // are never used, unlike Android, which picks them by the device configuration.
            var dir = Path.Combine(Device.AppFolder, "Resources", "values");
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (name == null) continue;
                        string kind = e.Name.LocalName;
                        if (kind == "item") kind = (string)e.Attribute("type") ?? kind;
                        if (kind == "string-array") kind = "array";
                        values[(kind, name)] = kind == "array" ? e.Elements("item").Select(i => Text(i)).ToArray() : Text(e);
                    }
            sByName = byName; sValues = values; sById = byId;
        }

        /// <summary>The text of a value element as aapt compiles it: outer quotes dropped, escapes resolved.</summary>
        static string Text(XElement e)
        {
            string s = string.Concat(e.Nodes().Select(n => n is XText t ? t.Value : n is XElement x ? Text(x) : ""));
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            else s = Regex.Replace(s, @"\s+", " ");
            return Regex.Replace(s, @"\\(u[0-9a-fA-F]{4}|.)", m =>
            {
                var c = m.Groups[1].Value;
                return c[0] == 'u' && c.Length == 5 ? ((char)Convert.ToInt32(c.Substring(1), 16)).ToString() : c == "n" ? "\n" : c == "t" ? "\t" : c;
            });
        }

        internal static string KindOf(int id) { lock (sLock) { Load(); return sById.TryGetValue(id, out var e) ? e.Kind : null; } }

        internal static string AndroidString(int id)
        {
            // Only the framework's Ok string has text here; every other framework string id gives
            // null, while Android resolves them all.
            return id == Android.Resource.String.Ok ? "OK" : null;
        }

        internal static string NameOf(int id) { lock (sLock) { Load(); return sById.TryGetValue(id, out var e) ? e.Name : null; } }

        internal static int IdOf(string kind, string name)
        {
            lock (sLock)
            {
                Load();
                if (sByName.TryGetValue((kind, name), out var id)) return id;
                if (kind != "id") return 0;
                // An id name missing from the Resource classes gets a new id at run time, counting
                // up from sNextId; aapt assigns every id at build time. Any other kind gives 0, as
                // Android's Resources.GetIdentifier does for an unknown name.
                sByName[(kind, name)] = id = sNextId++;
                sById[id] = (kind, name);
                return id;
            }
        }

        internal static object Value(int id, string kind)
        {
            lock (sLock)
            {
                Load();
                if (!sById.TryGetValue(id, out var e)) return null;
                sValues.TryGetValue((kind, e.Name), out var v);
                return v is string s ? Resolve(s) : v is string[] a ? a.Select(Resolve).ToArray() : v;
            }
        }

        static string Named(string kind, string name) { lock (sLock) { Load(); return sValues.TryGetValue((kind, name), out var v) ? v as string : null; } }

        /// <summary>"@string/x" to its value; a literal stays as it is.</summary>
        internal static string Resolve(string s)
        {
            if (s == null || s.Length < 2 || s[0] != '@') return s;
            var m = Regex.Match(s, @"^@(\w+)/(\w+)$");
            if (!m.Success) return s;
            var kind = m.Groups[1].Value;
            if (kind == "string")
                return Resolve(Named(kind, m.Groups[2].Value)) ?? throw new Android.Content.Res.Resources.NotFoundException("No resource " + s);
            // Only @string references are resolved; @color, @dimen and other references stay as
            // literal text, unlike Android, which resolves them too.
            return s;
        }

        /// <summary>The id a reference names ("@+id/y"), or NoId for a literal.</summary>
        internal static int IdFor(string reference)
        {
            var m = reference == null ? null : Regex.Match(reference, @"^@\+?(\w+)/(\w+)$");
            return m != null && m.Success ? IdOf(m.Groups[1].Value, m.Groups[2].Value) : View.NoId;
        }
        internal static string EntryName(string reference) { return reference?.Substring(reference.IndexOf('/') + 1); }

        internal static XDocument LoadXml(string kind, int id)
        {
            var name = NameOf(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var path = Path.Combine(Device.AppFolder, "Resources", kind, name + ".xml");
            if (!File.Exists(path)) throw new Android.Content.Res.Resources.NotFoundException("File res/" + kind + "/" + name + ".xml from xml type " + kind + " resource ID #0x" + id.ToString("x"));
            return XDocument.Load(path, LoadOptions.SetLineInfo);
        }

        internal static float ParseDimen(string s)
        {
            var m = Regex.Match(s ?? "", @"^\s*(-?[\d.]+)\s*(dp|dip|sp|px|pt|mm|in)?\s*$");
            // The unit is dropped, so 16dp, 16sp and 16px all give 16, unlike Android, which
            // scales dp and sp by the display; text that does not match the pattern gives 0.
            return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0f;
        }
    }

    /// <summary>Inflates Resources/layout/NAME.xml: element names to view classes, attributes through the views' (Context, IAttributeSet) constructors.</summary>
    internal static class LayoutBuilder
    {
        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
        static readonly string[] sShortNamespaces = { "Android.Widget", "Android.Views" };

        internal static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            var doc = ResourceTable.LoadXml("layout", resource);
            var name = ResourceTable.NameOf(resource);
            var element = doc.Root;
            var view = Create(context, element, name);
            var attrs = new XmlAttributeSet(element);
            ViewGroup.LayoutParams lp = null;
            if (root != null)
            {
                lp = root.GenerateLayoutParams(attrs);
                if (!attachToRoot) view.LayoutParameters = lp;
            }
            InflateChildren(context, element, view as ViewGroup, name);
            if (root != null && attachToRoot) { root.AddView(view, lp); return root; }
            return view;
        }

        static void InflateChildren(Context context, XElement element, ViewGroup parent, string layout)
        {
            foreach (var child in element.Elements())
            {
                if (parent == null) throw Error(layout, child, "<" + child.Name.LocalName + "> inside a view that is no ViewGroup", null);
                var view = Create(context, child, layout);
                var lp = parent.GenerateLayoutParams(new XmlAttributeSet(child));
                InflateChildren(context, child, view as ViewGroup, layout);
                parent.AddView(view, lp);
            }
        }

        static System.Exception Error(string layout, XElement e, string what, System.Exception inner)
        {
            var line = ((System.Xml.IXmlLineInfo)e).LineNumber;
            return new InflateException("Binary XML file res/layout/" + layout + ".xml line #" + line + ": " + what, inner);
        }

        static View Create(Context context, XElement element, string layout)
        {
            var tag = element.Name.LocalName;
            // Only view classes are found, so tags such as include and merge fail here with an
            // InflateException, unlike Android's LayoutInflater, which handles them.
            var type = ViewType(tag) ?? throw Error(layout, element, "Error inflating class " + tag, null);
            var attrs = new XmlAttributeSet(element);
            try
            {
                var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null)
                    ?? throw new MissingMethodException(type.FullName + " has no (Context, IAttributeSet) constructor");
                return (View)ctor.Invoke(new object[] { context, attrs });
            }
            catch (TargetInvocationException e) { throw Error(layout, element, "Error inflating class " + tag, e.InnerException); }
            catch (MissingMethodException e) { throw Error(layout, element, "Error inflating class " + tag, e); }
        }

        /// <summary>Android widgets by short name, others by full name (app types, or Java names like android.support.v7.widget.Toolbar).</summary>
        internal static Type ViewType(string tag)
        {
            lock (sTypes)
            {
                if (sTypes.TryGetValue(tag, out var known)) return known;
                var mine = typeof(View).Assembly;
                var app = Device.AppAssembly;
                Type t = null;
                if (!tag.Contains('.'))
                    t = sShortNamespaces.Select(ns => mine.GetType(ns + "." + tag)).FirstOrDefault(x => x != null);
                else
                {
                    var dotted = string.Join(".", tag.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
                    t = app.GetType(tag) ?? mine.GetType(tag) ?? mine.GetType(dotted);
                }
                if (t != null && !typeof(View).IsAssignableFrom(t)) t = null;
                return sTypes[tag] = t;
            }
        }
    }
}
