/*
 * Provides string helpers for input validation, date parsing, barcode handling and display
 * formatting. Some date helpers parse as US English and reformat for the current culture. Others
 * parse exact server formats and return null on failure. The phone and barcode helpers work on
 * fixed character positions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System
{
    public static class StringExtension
    {
        public static bool IsValidPhoneNumber (this string s)
        {
            // Requires a leading plus, then 8 to 15 digits and nothing else: "+12345678" passes,
            // while "12345678" and "+1 2345678" fail.
            Regex phoneRegex = new Regex (@"^(\+)([0-9]{8,15})$"); 
            return !String.IsNullOrWhiteSpace(s) && phoneRegex.IsMatch(s);
        }

        public static bool IsValidEmail(this string s)
        {
            return !String.IsNullOrWhiteSpace(s) && s.Contains('@');
        }

        public static string Reverse (this string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse (charArray);
            return new string (charArray);
        }

        public static string ToLocalDateFormat(this string s)
        {
            CultureInfo culture = new CultureInfo ("en-US");
            DateTime time = DateTime.Parse (s, culture);
            DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
            return time.ToString (dtfi.ShortDatePattern);
        }

        public static string ToLocalDateTimeFormat(this string s)
        {
            CultureInfo culture = new CultureInfo ("en-US");
            DateTime time = DateTime.Parse (s, culture);
            return time.ToUIFormat ();
        }

        public static DateTime ToDateTime(this string s)
        {
            CultureInfo culture = new CultureInfo ("en-US");
            return s.ToDateTime (culture);
        }

        public static DateTime ToDateTime(this string s, CultureInfo culture)
        {
            // A blank string yields the current UTC time rather than an error; other unparsable
            // text throws.
            if (String.IsNullOrWhiteSpace (s))
                return  DateTime.UtcNow;
            return DateTime.Parse (s, culture);
        }

        public static DateTime? ToShortDate(this string s)
        {
            if (String.IsNullOrWhiteSpace (s))
                return null;
            try
            {
                return DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch 
            {
                return null;
            }
        }

        public static DateTime? ToDate(this string s)
        {
            if (String.IsNullOrWhiteSpace (s))
                return null;
            try
            {
                // Accepts only the exact DateFormat shape; any mismatch is caught and returned as
                // null.
                return DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
            catch 
            {
                return null;
            }
        }

        public static DateTime? ToDateWithNoFormat(this string s)
        {
            if (String.IsNullOrWhiteSpace (s))
                return null;
            try
            {
                return DateTime.Parse(s, CultureInfo.InvariantCulture);
            }
            catch 
            {
                return null;
            }
        }

        public static string Gtin(this string barcode)
        {
            if (String.IsNullOrWhiteSpace (barcode))
                return String.Empty;
            // Takes the 14 characters after a leading "01" or "001", and shorter input throws from
            // Substring. Example: "0112345678901234" gives "12345678901234".
            if (!barcode.StartsWith("01") && !barcode.StartsWith("001"))
                return String.Empty;

            if (!barcode.StartsWith ("01"))
                return barcode.Substring (3, 14);

            return barcode.Substring (2, 14);
        }

        public static string TrimBarcode (this string barcode)
        {
            if (String.IsNullOrEmpty (barcode))
                return barcode;
            // Drops the first character only when it is not a zero: "5123" becomes "123", and
            // "0123" is kept.
            if (!barcode.StartsWith ("0"))
                return barcode.Remove (0, 1);

            return barcode;
        }

        public static string ToPhoneFormat (this string phone)
        {
            if (String.IsNullOrWhiteSpace (phone))
                return phone;

            // Each index counts the spaces already inserted: "+1234567890123" becomes "+123 456
            // 789 01 23".
            if (phone.Length == 14)
                return phone.Insert (4, " ").Insert (8, " ").Insert (12, " ").Insert (15, " ");

            // Other lengths get up to three spaces, and each check sees the already lengthened
            // string.
            if (phone.Length > 5)
                phone = phone.Insert (4, " ");

            if (phone.Length > 9)
                phone = phone.Insert (8, " ");

            if (phone.Length > 12)
                phone = phone.Insert (11, " ");

            return phone;
        }

        public static string[] SplitNames(this string fullName)
        {
            // Splits at the last space; with no space, or a space only at index 0, the whole
            // string becomes the first name. Example: "Mary Ann Lee" gives ["Mary Ann", "Lee"]. A
            // null fullName throws.
            int lastSpaceIndex = fullName.LastIndexOf (' ');
            if (lastSpaceIndex < 1)
                return new string[]{ fullName, String.Empty };
            
            string firstName = fullName.Substring (0, lastSpaceIndex);
            string lastName = fullName.Split (' ').LastOrDefault ();
            return new string[]{ firstName, lastName };
        }

        public static string RemoveSpecChars(this string barcode)
        {
            // Removes every "]e0" occurrence; null and empty input both come back as an empty
            // string.
            if (!String.IsNullOrEmpty (barcode))
                return barcode.Replace ("]e0", "");

            return String.Empty;
        }
    }
}
