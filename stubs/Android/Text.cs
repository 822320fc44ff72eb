// Stands in for Android.Text, Android.Text.Style, .Method, .Format and .Util of Xamarin.Android:
// styled text keeps its characters and spans (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassText = 1, ClassPhone = 3, TextVariationEmailAddress = 32 }
    [Flags] public enum SpanTypes { ExclusiveExclusive = 33 }

    public interface ISpanned : ICharSequence { }
    public interface ISpannable : ISpanned { void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags); }
    public interface IEditable : ISpannable { }

    public interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);
        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }

    public class TextChangedEventArgs : EventArgs { }

    /// <summary>Characters with spans over them; the spans are kept, not drawn.</summary>
    public abstract class SpannedText : Java.Lang.Object, IEditable
    {
        internal readonly StringBuilder mText;
        /// <summary>The spans in the order set: what, start, end (the device reads them to tap a link).</summary>
        public readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();
        protected SpannedText(string text) { mText = new StringBuilder(text ?? string.Empty); }
        public int Length() { return mText.Length; }
        public override string ToString() { return mText.ToString(); }
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Bounds errors surface here as the .NET IndexOutOfRangeException, whereas Android
            // throws Java's IndexOutOfBoundsException.
            if (start < 0 || end < start || end > mText.Length) throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {mText.Length}");
            Spans.RemoveAll(s => s.What == what);
            Spans.Add((what, start, end));
        }
    }

    public class SpannableString : SpannedText
    {
        public SpannableString(string source) : base(source) { }
    }

    public class SpannableStringBuilder : SpannedText
    {
        public SpannableStringBuilder() : base(string.Empty) { }
        public SpannableStringBuilder Append(string text) { mText.Append(text); return this; }
        public SpannableStringBuilder Append(ICharSequence text)
        {
            int offset = mText.Length;
            mText.Append(text?.ToString());
            if (text is SpannedText t) Spans.AddRange(t.Spans.Select(s => (s.What, s.Start + offset, s.End + offset)));
            return this;
        }
        public SpannableStringBuilder Delete(int start, int end)
        {
            int n = end - start;
            mText.Remove(start, n);
            for (int i = Spans.Count - 1; i >= 0; i--)
            {
                var s = Spans[i];
                int a = s.Start >= end ? s.Start - n : System.Math.Min(s.Start, start), b = s.End >= end ? s.End - n : System.Math.Min(s.End, start);
                if (a == b && s.Start != s.End) Spans.RemoveAt(i); else Spans[i] = (s.What, a, b);
            }
            return this;
        }
    }

    public static class Html
    {
        /// <summary>The text of the markup: line breaks for br and paragraphs, tags dropped, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            string text = Regex.Replace(source ?? string.Empty, @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            // Every tag is dropped and no spans are made, so links and bold text come back as
            // plain text; Android's FromHtml attaches style and URL spans.
            return new SpannableString(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)));
        }
    }

    public class TextPaint : Paint { }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public virtual void UpdateDrawState(TextPaint tp) { }
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        /// <summary>
        /// The color is ignored and not kept, unlike Android, where the span stores it and paints
        /// the text with it.
        /// </summary>
        public ForegroundColorSpan(int color) { }
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(View widget);
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject { }

    /// <summary>Marks a text view whose clickable spans take taps.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static LinkMovementMethod sInstance;
        public static IMovementMethod Instance { get { return sInstance ?? (sInstance = new LinkMovementMethod()); } }
    }
}

namespace Android.Text.Format
{
    public static class DateUtils
    {
        public const long MinuteInMillis = 60000;

        /// <summary>"5 minutes ago", "3 hours ago", "2 days ago" (or "In ..." ahead of now); a week or more away, the date.</summary>
        public static string GetRelativeTimeSpanString(long time, long now, long minResolution)
        {
            // minResolution is ignored here, while Android uses it to pick the smallest unit
            // shown.
            long d = System.Math.Abs(now - time) / MinuteInMillis;
            long count = d < 60 ? d : d < 24 * 60 ? d / 60 : d / (24 * 60);
            if (d >= 7 * 24 * 60)
                return DateTimeOffset.FromUnixTimeMilliseconds(time).LocalDateTime.ToString("MMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture);
            string span = count + (d < 60 ? " minute" : d < 24 * 60 ? " hour" : " day") + (count == 1 ? "" : "s");
            return now >= time ? span + " ago" : "In " + span;
        }
    }
}

namespace Android.Text.Util
{
    [Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2 }
}
