// Stand-in for InfoPath Forms Services (Microsoft.Office.InfoPath.Server), which this machine
// lacks: the date formatting of form controls and the script data of a culture, with plain bodies
// of their own.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;

namespace Microsoft.Office.InfoPath.Server.Controls
{
    public abstract class FormattingInfo
    {
        /// <summary>
        /// Persian and Arabic-Indic digits become Latin ones, and the Arabic decimal and group
        /// separators a point and a comma.
        /// </summary>
        protected static string ReplaceNonLatinDigitsAndPunctuation(string value)
        {
            return new string(value.Select(c =>
                (c >= '\u06F0' && c <= '\u06F9') ? (char)('0' + c - '\u06F0') :
                (c >= '\u0660' && c <= '\u0669') ? (char)('0' + c - '\u0660') :
                c == '\u066B' ? '.' : (c == '\u066C' || c == '\u060C') ? ',' : c).ToArray());
        }
    }

    /// <summary>
    /// The date formatting of a form control. Data types: 1 date, 2 time, 3 date and time.
    /// </summary>
    public class DateFormattingInfo : FormattingInfo
    {
        private int _dataType;
        private string _dateFormat;

        public DateFormattingInfo(int lcid, SPCalendarType calendarType, int dataType, string dateFormat)
        {
            Lcid = lcid;
            CalendarType = calendarType;
            _dataType = dataType;
            _dateFormat = dateFormat;
        }

        public int Lcid { get; private set; }
        public SPCalendarType CalendarType { get; private set; }

        private string Iso8601Format
        {
            get { return _dataType == 1 ? "yyyy-MM-dd" : _dataType == 2 ? "HH:mm:ss" : "yyyy-MM-ddTHH:mm:ss"; }
        }

        private string GetDateFormat()
        {
            return _dateFormat;
        }

        /// <summary>
        /// The culture of lcid, on the calendar of the calendar type when the culture has it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CultureInfo GetCultureInfoFromLCIDAndCalendarType(int lcid, SPCalendarType calendarId)
        {
            CultureInfo culture = new CultureInfo(lcid, false);
            Calendar calendar = culture.OptionalCalendars.FirstOrDefault(c =>
                calendarId == SPCalendarType.Hijri ? c is HijriCalendar :
                calendarId == SPCalendarType.Hebrew ? c is HebrewCalendar : c is GregorianCalendar);
            if (calendar != null)
                culture.DateTimeFormat.Calendar = calendar;
            return culture;
        }

        private static string GetTimezone(string value)
        {
            Match match = Regex.Match(value, @"(Z|[+-]\d{2}:\d{2})$");
            return match.Success ? match.Value : null;
        }

        private bool TryParseIso8601(string value, out DateTime dateTime, out string date)
        {
            bool parsed = DateTime.TryParseExact(value, Iso8601Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
            date = parsed ? dateTime.ToString(Iso8601Format, CultureInfo.InvariantCulture) : null;
            return parsed;
        }

        private static bool ValidateUnformatedDate(DateTime dateTime, CultureInfo culture)
        {
            return dateTime >= culture.DateTimeFormat.Calendar.MinSupportedDateTime && dateTime <= culture.DateTimeFormat.Calendar.MaxSupportedDateTime;
        }

        /// <summary>
        /// Turns the text of the control back into its ISO 8601 value; text that does not parse
        /// comes back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Unformat(string formattedValue)
        {
            string value = ReplaceNonLatinDigitsAndPunctuation(formattedValue);
            string timezone = GetTimezone(value);
            if (timezone != null)
                value = value.Replace(timezone, null);
            DateTime dateTime;
            string date;
            CultureInfo culture = GetCultureInfoFromLCIDAndCalendarType(Lcid, CalendarType);
            if (TryParseIso8601(value, out dateTime, out date))
                return date + timezone;
            if (DateTime.TryParseExact(value, GetDateFormat(), culture, DateTimeStyles.AllowWhiteSpaces, out dateTime) && ValidateUnformatedDate(dateTime, culture))
                return dateTime.ToString(Iso8601Format, CultureInfo.InvariantCulture) + timezone;
            return formattedValue;
        }
    }

    public static class NumberFormattingInfo
    {
        private static readonly string[] Separators = { ".", ",", " ", "'", "\u066B", "\u066C", "\u00A0" };

        /// <summary>
        /// The index of a separator among the ones that forms know, or -1.
        /// </summary>
        private static int ParseSeparatorString(string separator)
        {
            return Array.IndexOf(Separators, separator);
        }

        /// <summary>
        /// The group sizes as the digits of one number: [3, 2] gives 32.
        /// </summary>
        private static int EncodeNumberGroupSizes(CultureInfo culture)
        {
            return culture.NumberFormat.NumberGroupSizes.Aggregate(0, (code, size) => code * 10 + size);
        }
    }
}

namespace Microsoft.Office.InfoPath.Server.Runtime
{
    /// <summary>
    /// Writes the script object that the browser form uses to read and write dates of a culture.
    /// </summary>
    public static class CultureDataBuilder
    {
        private static readonly Regex IgnorableStringsRegex = new Regex("^(?:[^']*'([^']*)')*[^']*$");
        private static readonly string RegExpFormattingLiterals = "',.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Generate(CultureInfo culture, StreamWriter outputText, out string variableName)
        {
            variableName = "dateTime" + culture.LCID.ToString(CultureInfo.InvariantCulture);
            outputText.WriteLine("var {0}=new Object;", variableName);
            outputText.WriteLine("{0}.k_objNamesOfMonths=new Array(\"{1}\");", variableName, string.Join("\",\"", culture.DateTimeFormat.MonthNames));
            outputText.WriteLine("{0}.formatShortDate=\"{1}\"; ", variableName, culture.DateTimeFormat.ShortDatePattern);
            outputText.WriteLine("{0}.formatLongDate=\"{1}\"; ", variableName, culture.DateTimeFormat.LongDatePattern);
            BuildDayRegExp(outputText, variableName + ".k_objDayREs", culture.DateTimeFormat.DayNames, culture.DateTimeFormat.AbbreviatedDayNames);
            BuildUnformatDateRegExp(outputText, variableName + ".k_objDateInfo", culture);
            BuildUnformatTimeRegExp(outputText, variableName + ".k_strUnformatTime", culture);
        }

        private static void BuildDayRegExp(StreamWriter outputText, string name, string[] longNames, string[] shortNames)
        {
            outputText.WriteLine("{0}=new Array({1});", name, string.Join(",", longNames.Select((longName, i) =>
                string.Format("new RegExp(\"^({0}|{1})$\", \"i\")", Regex.Escape(longName), Regex.Escape(shortNames[i])))));
        }

        /// <summary>
        /// A pattern's runs of field letters become digit groups and the rest is matched as it is.
        /// </summary>
        private static string PatternRegExp(string pattern, string fields)
        {
            return "^" + Regex.Replace(pattern, "([" + fields + "])\\1*|[^" + fields + "]+", m =>
                fields.IndexOf(m.Value[0]) >= 0 ? "(\\\\d{1," + Math.Max(2, m.Length) + "})" : Regex.Escape(m.Value).Replace("\\", "\\\\")) + "$";
        }

        private static void BuildUnformatDateRegExp(StreamWriter outputText, string name, CultureInfo culture)
        {
            outputText.WriteLine("{0}=\"{1}\"; ", name, PatternRegExp(culture.DateTimeFormat.ShortDatePattern, "dMy"));
        }

        private static void BuildUnformatTimeRegExp(StreamWriter outputText, string name, CultureInfo culture)
        {
            outputText.WriteLine("{0}=\"{1}\"; ", name, PatternRegExp(culture.DateTimeFormat.LongTimePattern.Replace("tt", "").Trim(), "Hhms"));
        }
    }
}
