// Part of the Project Server stand-in: conversion between dates and the text that Project Web App
// shows and reads, in the locale of a text converter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Office.Project.Library;

namespace Microsoft.Office.Project.Data
{
    public static class Constants
    {
        /// <summary>
        /// The dates that stand for "no date".
        /// </summary>
        public static readonly DateTime BadDate = DateTime.MinValue;
        public static readonly DateTime BadDate2 = DateTime.MaxValue;
    }
}

namespace Microsoft.Office.Project.Library
{
    public static class Utilities
    {
        public static readonly DateTime MinProjectDate = new DateTime(1984, 1, 1);
        public static readonly DateTime MaxProjectDate = new DateTime(2149, 12, 31, 23, 59, 0);

        /// <summary>
        /// Clamps a date to the range that projects can hold; success is false when it was outside.
        /// </summary>
        public static DateTime ConstrainDateTime(DateTime date, ref bool success)
        {
            success = date >= MinProjectDate && date <= MaxProjectDate;
            return date < MinProjectDate ? MinProjectDate : date > MaxProjectDate ? MaxProjectDate : date;
        }

        /// <summary>
        /// The culture's native digits, and the Persian and Arabic-Indic ones, become Latin digits.
        /// </summary>
        public static string NormalizeNumbers(string s, CultureInfo culture)
        {
            string[] native = culture.NumberFormat.NativeDigits;
            return new string(s.Select(c =>
                (c >= '\u06F0' && c <= '\u06F9') ? (char)('0' + c - '\u06F0') :
                (c >= '\u0660' && c <= '\u0669') ? (char)('0' + c - '\u0660') :
                Array.IndexOf(native, c.ToString()) >= 0 ? (char)('0' + Array.IndexOf(native, c.ToString())) : c).ToArray());
        }

        public static bool ConvertToDateTime(object value, out DateTime date, CultureInfo culture)
        {
            date = DateTime.MinValue;
            try
            {
                date = Convert.ToDateTime(value, culture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return false;
            }
        }
    }
}

namespace Microsoft.Office.Project.Conversion
{
    public enum TextConversionStatus
    {
        Success = 0,
        FormatError = 1,
        ErrorInConstraint = 2,
    }

    public enum MissingTimeAction
    {
        None = 0,
        Start = 1,
        Finish = 2,
    }

    public enum DateFormatType
    {
        Default = 0,
        ShortDate = 1,
        LongDate = 2,
        ShortDateTime = 3,
        ShortTime = 4,
    }

    public class AccrualConverter
    {
    }

    public class ConversionConfiguration
    {
        public int DateDefaultStartSecs = 8 * 3600;
        public int DateDefaultFinishSecs = 17 * 3600;
    }

    /// <summary>
    /// The locale and the status of the conversions of one user.
    /// </summary>
    public class TextConverter
    {
        private DateTimeFormatInfo dateTimeFormat;

        public TextConverter(CultureInfo localeCulture, CultureInfo languageCulture)
        {
            LocaleCulture = localeCulture;
            LanguageCulture = languageCulture;
            Configuration = new ConversionConfiguration();
        }

        public CultureInfo LocaleCulture { get; private set; }
        public CultureInfo LanguageCulture { get; private set; }
        public ConversionConfiguration Configuration { get; private set; }
        public TextConversionStatus Status { get; private set; }

        public DateTimeFormatInfo DateFormat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dateTimeFormat ?? (dateTimeFormat = (DateTimeFormatInfo)LocaleCulture.DateTimeFormat.Clone()); }
        }

        public string InvalidDate
        {
            get { return "NA"; }
        }

        public string ErrorText
        {
            get { return "#ERROR"; }
        }

        public bool IsSuccess(TextConversionStatus status)
        {
            return status == TextConversionStatus.Success;
        }

        internal void SetStatus(TextConversionStatus status, bool throwOnError)
        {
            Status = status;
            if (throwOnError && status != TextConversionStatus.Success)
                throw new FormatException("The text is not a valid date: " + status);
        }
    }

    public class DateConverter
    {
        private static readonly Dictionary<string, string> DotNetTokens = new Dictionary<string, string>
        {
            { "yyyy", "yyyy" }, { "yy", "yy" }, { "mmmm", "MMMM" }, { "mmm", "MMM" }, { "mm", "MM" }, { "m", "%M" },
            { "dddd", "dddd" }, { "ddd", "ddd" }, { "dd", "dd" }, { "d", "%d" }, { "hh", "HH" }, { "h", "%H" },
            { "nn", "mm" }, { "n", "%m" }, { "ss", "ss" }, { "s", "%s" },
        };

        private TextConverter textConverter;

        public DateConverter(TextConverter textConverter)
        {
            this.textConverter = textConverter;
            ConstrainToProjectRange = true;
        }

        public bool ConstrainToProjectRange { get; set; }

        private bool RoundToMinute
        {
            get { return true; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime Parse(string s)
        {
            return Parse(s, MissingTimeAction.Start);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime Parse(string s, MissingTimeAction missingTimeAction)
        {
            DateTime result;
            textConverter.SetStatus(ParseCore(s, false, missingTimeAction, out result), true);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TextConversionStatus TryParseReturnStatus(string s, MissingTimeAction missingTimeAction, out DateTime result)
        {
            TextConversionStatus status = ParseCore(s, true, missingTimeAction, out result);
            textConverter.SetStatus(status, false);
            return status;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Format(DateTime date, string formatString)
        {
            return Format(date, formatString, 0, 0);
        }

        /// <summary>
        /// Writes the date with a Project format string, such as "mm/dd/yyyy hh:nn", in the
        /// converter's date format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Format(DateTime date, string formatString, int firstDayOfWeek, int firstWeekOfYear)
        {
            if (string.IsNullOrEmpty(formatString))
                return CompleteDateTime(date);
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < formatString.Length; )
            {
                string token = NextFormatToken(formatString, ref i);
                string dotNet;
                builder.Append(DotNetTokens.TryGetValue(token, out dotNet) ? date.ToString(dotNet, textConverter.DateFormat) : token);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The next token of a Project format string: a run of one format letter, lower case, or
        /// any other single character.
        /// </summary>
        private string NextFormatToken(string format, ref int i)
        {
            int start = i;
            char letter = char.ToLowerInvariant(format[i]);
            if ("ymdhnsqwc".IndexOf(letter) < 0)
                return format[i++].ToString();
            while (i < format.Length && char.ToLowerInvariant(format[i]) == letter)
                i++;
            return format.Substring(start, i - start).ToLowerInvariant();
        }

        private string CompleteDateTime(DateTime date)
        {
            return date.ToString("g", textConverter.DateFormat);
        }

        private string GetFormatString(DateTime value, DateFormatType format)
        {
            DateTimeFormatInfo info = textConverter.DateFormat;
            switch (format)
            {
                case DateFormatType.ShortDate: return info.ShortDatePattern;
                case DateFormatType.LongDate: return info.LongDatePattern;
                case DateFormatType.ShortDateTime: return info.ShortDatePattern + " " + info.ShortTimePattern;
                case DateFormatType.ShortTime: return info.ShortTimePattern;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected TextConversionStatus ToStringCore(DateTime value, DateFormatType format, bool tryToString, out string result)
        {
            if (RoundToMinute && value.Second >= 30)
                value = value.AddSeconds(30.0);
            string formatString = GetFormatString(value, format);
            result = formatString == null ? CompleteDateTime(value) : value.ToString(formatString, textConverter.DateFormat);
            return TextConversionStatus.Success;
        }

        /// <summary>
        /// Trims the text; empty text is a format error.
        /// </summary>
        private string Preparse(string s, bool tryParse, out TextConversionStatus status)
        {
            s = (s ?? "").Trim();
            status = s.Length == 0 ? TextConversionStatus.FormatError : TextConversionStatus.Success;
            return s;
        }

        /// <summary>
        /// Reads dates written without separators, such as 20230811.
        /// </summary>
        private TextConversionStatus CustomParse(string s, bool tryParse, out DateTime result)
        {
            return DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyyMMddHHmm" }, textConverter.DateFormat, DateTimeStyles.None, out result)
                ? TextConversionStatus.Success : TextConversionStatus.FormatError;
        }

        /// <summary>
        /// Reads a date in the converter's date format. A date without time gets the configured
        /// start or finish time, and the result is kept in the project range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TextConversionStatus ParseCore(string s, bool tryParse, MissingTimeAction missingTimeAction, out DateTime result)
        {
            result = DateTime.MinValue;
            TextConversionStatus status;
            s = Preparse(s, tryParse, out status);
            if (status == TextConversionStatus.Success && !DateTime.TryParse(s, textConverter.DateFormat, DateTimeStyles.NoCurrentDateDefault, out result))
                status = CustomParse(s, tryParse, out result);
            if (status == TextConversionStatus.Success)
            {
                if (result.TimeOfDay == TimeSpan.Zero && missingTimeAction != MissingTimeAction.None)
                    result = result.AddSeconds(missingTimeAction == MissingTimeAction.Start ? textConverter.Configuration.DateDefaultStartSecs : textConverter.Configuration.DateDefaultFinishSecs);
                bool constrained = true;
                if (ConstrainToProjectRange)
                    result = Utilities.ConstrainDateTime(result, ref constrained);
                if (!constrained)
                    status = TextConversionStatus.ErrorInConstraint;
            }
            else if (!tryParse)
                throw new FormatException("The text is not a valid date.");
            return status;
        }
    }
}
