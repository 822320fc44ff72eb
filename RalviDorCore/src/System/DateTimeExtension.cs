/*
 * Formats DateTime values as server strings assembled by hand with zero-padded fields, and as
 * display strings in the current culture. ToServerFormat appends the time to the date from
 * ToShortServerFormat, giving the shape of DateFormat.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace System
{
    public static class DateTimeExtension
    {
        public const string ShortDateFormat = "yyyy-MM-dd";
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ssZ";

        public static string ToServerFormat(this DateTime date)
        {
            StringBuilder sb = new StringBuilder ();
            // Each field under ten gets a leading zero, so 9:05:03 becomes "09:05:03Z". The Z is
            // appended whatever the value of date.Kind.
            if (date.Hour < 10)
                sb.Append ('0');
            sb.Append (date.Hour.ToString () + ":");

            if (date.Minute < 10)
                sb.Append ('0');
            sb.Append (date.Minute.ToString () + ":");

            if (date.Second < 10)
                sb.Append ('0');
            sb.Append (date.Second.ToString () + "Z");

            return date.ToShortServerFormat() + "T" + sb.ToString();
        }

        public static string ToUIFormat(this DateTime date)
        {
            return date.ToString ("G");
        }

        public static string ToShortServerFormat(this DateTime date)
        {
            StringBuilder sb = new StringBuilder ();
            // The year is not padded, so a year below 1000 comes out with fewer than four digits.
            sb.Append (date.Year.ToString () + "-");

            if (date.Month < 10)
                sb.Append ('0');
            sb.Append (date.Month.ToString () + "-");

            if (date.Day < 10)
                sb.Append ('0');
            sb.Append (date.Day.ToString ());

            return sb.ToString ();
        }

        public static string ToShortDate(this DateTime date)
        {
            return date.ToString ("d", CultureInfo.CurrentCulture);
        }
    }
}
