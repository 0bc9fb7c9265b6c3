// Part of the Parnian stand-in: reads a date written as year/month/day or day/month/year, with
// Latin, Persian or Arabic-Indic digits and an optional time; with the year last, the day comes
// first unless the culture writes the month first. Years up to 1900 are read in the
// Persian calendar and later years in the Gregorian one.
using System;
using System.Globalization;
using System.Linq;

namespace Parnian.Library.PersianCulture
{
    public static class PersianCalendarHelper
    {
        private static string NormalizeDigits(string s)
        {
            return new string(s.Select(c =>
                (c >= '\u06F0' && c <= '\u06F9') ? (char)('0' + c - '\u06F0') :
                (c >= '\u0660' && c <= '\u0669') ? (char)('0' + c - '\u0660') : c).ToArray());
        }

        public static bool AnalyzeDateString(string s, CultureInfo culture, CultureInfo uiCulture, ref DateTime result, ref string resultAsString, ref CultureInfo cultureSpecified)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;
            string[] words = NormalizeDigits(s).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] parts = words[0].Split('/', '-', '.');
            int year, month, day;
            if (words.Length > 2 || parts.Length != 3 || parts.Any(p => p.Length == 0 || !p.All(char.IsDigit)))
                return false;
            if (parts[0].Length > 2)
            {
                year = int.Parse(parts[0]); month = int.Parse(parts[1]); day = int.Parse(parts[2]);
            }
            else if (parts[2].Length > 2)
            {
                // Day first, unless the culture writes the month first (as en-US does).
                string pattern = culture.DateTimeFormat.ShortDatePattern;
                bool monthFirst = !pattern.StartsWith("y") && pattern.IndexOf('M') < pattern.IndexOf('d');
                year = int.Parse(parts[2]);
                month = int.Parse(parts[monthFirst ? 0 : 1]);
                day = int.Parse(parts[monthFirst ? 1 : 0]);
            }
            else
                return false;
            TimeSpan time = TimeSpan.Zero;
            if (words.Length == 2 && !TimeSpan.TryParseExact(words[1], new[] { @"h\:mm", @"h\:mm\:ss" }, CultureInfo.InvariantCulture, out time))
                return false;
            bool persian = year <= 1900;
            Calendar calendar = persian ? (Calendar)new PersianCalendar() : new GregorianCalendar();
            try
            {
                result = calendar.ToDateTime(year, month, day, 0, 0, 0, 0).Add(time);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            resultAsString = string.Format(CultureInfo.InvariantCulture, "{0:0000}/{1:00}/{2:00}", year, month, day);
            cultureSpecified = persian ? culture : CultureInfo.InvariantCulture;
            return true;
        }
    }
}
