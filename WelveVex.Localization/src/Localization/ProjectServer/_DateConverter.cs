/*
 * Replaces Project Server's DateConverter parsing and formatting so that dates in the LCID 1065
 * locale go through the Persian calendar. GetTargetModule registers these methods as replacements
 * for DateConverter's Parse, Format, TryParseReturnStatus, ToStringCore and ParseCore. For that
 * reason `this` is treated as the converter: InvokeHelper reads its textConverter field and calls
 * its members by reflection. Parse1, Parse2, TryParseReturnStatus and ToString1 reach ParseCore
 * through reflection, and GetTargetModule also redirects that call here. ParseCore changes the
 * shared textConverter.DateFormat and the thread culture before it parses. Format2 and
 * ToStringCore produce the output text.
 */
using Parnian.Library;
using System;
using Microsoft.Office.Project.Conversion;
using System.Reflection;
using System.Threading;
using System.Globalization;
using WelveVex.BlueRider.Attributes;
using System.Text;
using Microsoft.Office.Project.Library;
using System.Configuration;
using WelveVex.HookingLibrary;
using Microsoft.SharePoint.JsonUtilities;
using BlueRider.Sharepoint;
using WelveVex.Localization.ProjectServer;
using Microsoft.Office.Project.Data;

namespace WelveVex.Localization.ProjectServer {
    /// <summary>
    /// Every instance method expects `this` to carry a textConverter field and converter methods
    /// such as ParseCore and CompleteDateTime, all reached by reflection.
    /// </summary>
    [Rider]
    public class _DateConverter {
        /// <summary>
        /// Calls ParseCore with tryParse false and MissingTimeAction.Start. Marking parameter 3 as
        /// by-ref in the ParameterModifier returns the out DateTime in paramsx[3]. With tryParse
        /// false, a failed parse makes ParseCore throw FormatException instead of returning a
        /// status.
        /// </summary>
        public DateTime Parse1(string s) {
            var target = new InvokeHelper(this);
            var textConverter = (TextConverter)target.GetField("textConverter");
            DateTime dateTime = new DateTime();
            var parms = new ParameterModifier(4);
            parms[3] = true;
            var paramsx = new object[] { s, false, MissingTimeAction.Start, dateTime };
            new InvokeHelper(textConverter).Invoke("SetStatus",
                    (TextConversionStatus)target.InvokeByOut("ParseCore", paramsx, parms), true);
            return (DateTime)paramsx[3];
        }

        /// <summary>
        /// Same as Parse1, except the caller chooses what time a date-only input receives.
        /// </summary>
        public DateTime Parse2(string s, MissingTimeAction missingTimeAction) {
            var target = new InvokeHelper(this);
            var textConverter = (TextConverter)target.GetField("textConverter");
            DateTime dateTime = new DateTime();

            var parms = new ParameterModifier(4);
            parms[3] = true;
            var paramsx = new object[] { s, false, missingTimeAction, dateTime };

            new InvokeHelper(textConverter).Invoke("SetStatus",
                    (TextConversionStatus)target.InvokeByOut("ParseCore", paramsx, parms), true);
            return (DateTime)paramsx[3];
        }


        /// <summary>
        /// Returns ParseCore's status without throwing. result stays DateTime.MinValue unless the
        /// status is Success.
        /// </summary>
        public TextConversionStatus TryParseReturnStatus(string s, MissingTimeAction missingTimeAction, out DateTime result) {
            var target = new InvokeHelper(this);
            var textConverter = (TextConverter)target.GetField("textConverter");
            result = DateTime.MinValue;
            

            // For the LCID 1065 locale, a slash-separated Persian date is first rewritten as a
            // Gregorian year/month/day string, so that ParseCore sees a Gregorian date.
            if (textConverter.LocaleCulture.LCID == 1065) {
                try {
                    {
                        CultureInfo persianCulture = new CultureInfo(1065);
                        persianCulture = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(persianCulture, new DateTimeFormatInfo());
                        DateTime dateResult = new DateTime();
                        String[] dateSegments = s.Split('/');
                        String first = string.Empty;
                        String middle = string.Empty;
                        String last = string.Empty;

                        // With fewer than two segments this line throws, and a non-numeric year
                        // throws in Int32.Parse. The empty catch swallows both, and s then goes on
                        // unchanged.
                        middle = dateSegments[1];
                        // A first segment longer than two characters is taken as the year
                        // (year-first); otherwise the third segment is the year (day-first), e.g.
                        // "20/05/1402" gives first=1402, last=20.
                        if (dateSegments[0].Length > 2) {
                            first = dateSegments[0];
                            last = dateSegments[2];
                        }
                        else {
                            first = dateSegments[2];
                            last = dateSegments[0];
                        }

                        // Years up to 1900 are treated as Persian. For example, "1402/05/20" is
                        // parsed with the Persian-calendar format, and its Gregorian parts rewrite
                        // s as "2023/8/11". A year such as 2023 is left for ParseCore as written.
                        if (Int32.Parse(first) <= 1900) {
                            dateResult = DateTime.Parse(String.Format("{0}/{1}/{2}", first, middle, last), persianCulture.DateTimeFormat);
                            s = String.Format("{0}/{1}/{2}", dateResult.Year, dateResult.Month, dateResult.Day);
                        }
                    }
                }
                catch { }
            }
            
            var valResult = new DateTime();
            var parms = new ParameterModifier(4);
            parms[3] = true;
            // tryParse is true here, so ParseCore reports a failure through the returned status
            // instead of throwing.
            var paramsx = new object[] { s, true, missingTimeAction, valResult };
            var txtStatus = (TextConversionStatus)target.InvokeByRef("ParseCore", ref paramsx, parms);
            if (txtStatus == TextConversionStatus.Success) {
                result = (DateTime)paramsx[3];
            }
            // SetStatus receives false here, while Parse1 and Parse2 pass true.
            new InvokeHelper(textConverter).Invoke("SetStatus", txtStatus, false);
            return txtStatus;
        }


        /// <summary>
        /// Delegates to Format2 with firstDayOfWeek and firstWeekOfYear both 0.
        /// </summary>
        public string Format1(DateTime date, string formatString) {
            return this.Format2(date, formatString, 0, 0);
        }
        /// <summary>
        /// Expands formatString token by token into date text. It uses the invariant culture for
        /// numbers and names, and it uses the converter's CompleteDateTime for the "c" token and
        /// for an empty format.
        /// </summary>
        public string Format2(DateTime date, string formatString, int firstDayOfWeek, int firstWeekOfYear) {
            var target = new InvokeHelper(this);
            var textConverter = (TextConverter)target.GetField("textConverter");

            // The LCID 1065 locale ignores both the format and the project-range constraint and
            // returns unpadded Persian year/month/day. For example, 2023-08-11 gives "1402/5/20".
            if (textConverter.LocaleCulture.LCID == 1065) {
                PersianCalendar cal = new PersianCalendar();
                return String.Format("{0}/{1}/{2}", cal.GetYear(date), cal.GetMonth(date), cal.GetDayOfMonth(date));
            }
            // When the converter is constrained to the project range, a date that
            // ConstrainDateTime cannot fit returns textConverter.InvalidDate instead of text.
            if ((bool)target.Invoke("get_ConstrainToProjectRange")) {
                bool success = true;
                date = Utilities.ConstrainDateTime(date, ref success);
                if (!success) {
                    return textConverter.InvalidDate;
                }
            }
            // A null or empty format falls back to the converter's complete date-time text.
            if (string.IsNullOrEmpty(formatString)) {
                return target.Invoke("CompleteDateTime", date).ToString();
            }
            StringBuilder builder = new StringBuilder();
            // Only NextFormatToken advances i, through its by-ref second argument. The loop
            // therefore depends on that method moving past each token it returns.
            for (int i = 0; i < formatString.Length; ) {
                var parms = new ParameterModifier(2);
                parms[1] = true;

                var paramsx = new object[] { formatString, i };
                var token = target.InvokeByRef("NextFormatToken", ref paramsx, parms).ToString();
                i = (int)paramsx[1];
                // Any token starting with '*' is reduced to "*", and the switch then drops it from
                // the output.
                if (!string.IsNullOrEmpty(token) && (token[0] == '*')) {
                    token = "*";
                }
                switch (token) {
                    case "n":
                        builder.Append(date.Minute.ToString(CultureInfo.InvariantCulture));
                        break;

                    case "h":
                        builder.Append(date.Hour.ToString(CultureInfo.InvariantCulture));
                        break;

                    // Lower-case "m" and "mm" are month tokens here; minutes use "n".
                    case "m":
                        builder.Append(date.Month.ToString(CultureInfo.InvariantCulture));
                        break;

                    case "d":
                        builder.Append(date.Day.ToString(CultureInfo.InvariantCulture));
                        break;

                    case "y":
                        builder.Append(" ");
                        break;

                    // Quarter of the year: August (8) gives (7/3)+1 = 3.
                    case "q":
                        builder.Append((((date.Month - 1) / 3) + 1).ToString(CultureInfo.InvariantCulture));
                        break;

                    // Weekday number from 1 to 7, counted from firstDayOfWeek. A Wednesday (3)
                    // with firstDayOfWeek 0 gives (3+7-0)%7+1 = 4; with firstDayOfWeek 1 it gives
                    // 3.
                    case "w":
                        builder.Append(((((((int)date.DayOfWeek) + 7) - firstDayOfWeek) % 7) + 1).ToString(CultureInfo.InvariantCulture));
                        break;

                    // Week of the year. firstDayOffset is the weekday number of January 1,
                    // computed as for "w". If January 1 is a Monday and firstDayOfWeek is 0, the
                    // offset is 2, so day 10 falls in week (10+2-2)/7+1 = 2. A positive
                    // firstWeekOfYear is then subtracted from that count.
                    case "ww":
                        int firstDayOffset = (((((int)date.AddDays(1 - date.DayOfYear).DayOfWeek) + 7) - firstDayOfWeek) % 7) + 1;
                        int week = ((date.DayOfYear + firstDayOffset - 2) / 7) + 1;
                        if (firstWeekOfYear > 0) {
                            week -= firstWeekOfYear;
                        }
                        builder.Append(week.ToString(CultureInfo.InvariantCulture));
                        break;

                    case "mm":
                        token = "MM";
                        builder.Append(date.ToString(token, CultureInfo.InvariantCulture));
                        break;

                    case "mmm":
                        token = "MMM";
                        builder.Append(date.ToString(token, CultureInfo.InvariantCulture));
                        break;

                    case "mmmm":
                        token = "MMMM";
                        builder.Append(date.ToString(token, CultureInfo.InvariantCulture));
                        break;

                    case "c":
                        builder.Append(target.Invoke("CompleteDateTime", date).ToString());
                        break;

                    case "hh":
                        token = "HH";
                        builder.Append(date.ToString(token, CultureInfo.InvariantCulture));
                        break;

                    // These tokens mean the same in .NET custom format strings, so they pass
                    // through unchanged.
                    case "ss":
                    case "dd":
                    case "ddd":
                    case "dddd":
                    case "yy":
                    case "yyyy":
                        builder.Append(date.ToString(token, CultureInfo.InvariantCulture));
                        break;

                    // Three y's give the two-digit year followed by a literal y; for example, 2023
                    // gives "23y".
                    case "yyy":
                        builder.Append(date.ToString("yy", CultureInfo.InvariantCulture));
                        builder.Append("y");
                        break;

                    case "*":
                        break;

                    // Unrecognised tokens are copied to the output as they are.
                    default:
                        builder.Append(token);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses with the current culture. An unparseable string returns today's date when
        /// bReturnTodayOnInvalidDate is set, and null otherwise.
        /// </summary>
        public static DateTime? GetDateTime(string dtText, bool bReturnTodayOnInvalidDate) {
            DateTime tmp;
            DateTime? date = null;

            if (bReturnTodayOnInvalidDate) date = DateTime.Today;

            if (DateTime.TryParse(dtText, out tmp))
                date = tmp;

            return date;
        }

        /// <summary>
        /// BadDate and BadDate2 render as an empty string. Every path returns Success, so callers
        /// never receive a failure status from this method.
        /// </summary>
        public TextConversionStatus ToStringCore(DateTime value, DateFormatType format, bool tryToString, out string result) {
            var target = new InvokeHelper(this);
            if ((value == Constants.BadDate) || (value == Constants.BadDate2)) {
                result = string.Empty;
            }
            else {
                // With RoundToMinute set, 10:15:45 becomes 10:16:15, so a format without seconds
                // shows the nearer minute; 10:15:29 is left as is.
                if (((bool)target.GetProperty("RoundToMinute")) && (value.Second >= 30)) {
                    value = value.AddSeconds(30.0);
                }
                // A null format string from GetFormatString falls back to the CompleteDateTime
                // text.
                var formatString = target.Invoke("GetFormatString", value, format);
                if (formatString != null) {
                    object textConverterObj = target.GetField("textConverter");
                    // For the LCID 1065 locale, the pattern is applied with a Persian-calendar
                    // DateTimeFormatInfo, so year, month and day print as Persian calendar values.
                    // Other locales use textConverter.DateFormat.
                    if (textConverterObj != null && ((TextConverter)textConverterObj).LocaleCulture.LCID == 1065) {
                        CultureInfo persianCulture = new CultureInfo(1065);
                        persianCulture = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(persianCulture, new DateTimeFormatInfo());
                        result = value.ToString(formatString.ToString(), persianCulture.DateTimeFormat);
                    }
                    else {
                        result = value.ToString(formatString.ToString(), ((TextConverter)target.GetField("textConverter")).DateFormat);
                    }
                }
                else {
                    result = target.Invoke("CompleteDateTime", value).ToString();
                }
            }
            return TextConversionStatus.Success;
        }

        /// <summary>
        /// errorText holds the formatted result. It becomes textConverter.ErrorText when a string
        /// fails ParseCore or when a non-string value cannot be converted to a DateTime.
        /// </summary>
        public string ToString1(object value, DateFormatType format) {
            var helper = new InvokeHelper(this);
            var textConverter = (TextConverter)helper.GetField("textConverter");
            string errorText = null;

            DateTime date = new DateTime();
            if (value is string) {
                // Performs the same Persian-to-Gregorian rewrite as TryParseReturnStatus. Here,
                // though, the converted date becomes text through ToShortDateString, which follows
                // the thread's current culture.
                if (textConverter.LocaleCulture.LCID == 1065) {
                    try {
                        CultureInfo persianCulture = new CultureInfo(1065);
                        persianCulture = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(persianCulture, new DateTimeFormatInfo());
                        DateTime dateResult = new DateTime();
                        String[] dateSegments = ((string)value).Split('/');
                        String first = string.Empty;
                        String middle = string.Empty;
                        String last = string.Empty;

                        middle = dateSegments[1];
                        if (dateSegments[0].Length > 2) {
                            first = dateSegments[0];
                            last = dateSegments[2];
                        }
                        else {
                            first = dateSegments[2];
                            last = dateSegments[0];
                        }

                        if (Int32.Parse(first) <= 1900) {
                            dateResult = DateTime.Parse(string.Format("{0}/{1}/{2}", first, middle, last), persianCulture.DateTimeFormat);
                            value = dateResult.ToShortDateString() ;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // Parses with tryParse true, then formats the parsed date through ToStringCore and
                // reads its out string from slot 3.
                var paramx = new ParameterModifier(4);
                paramx[3] = true;
                var paramsx = new object[] { value, true, MissingTimeAction.Start, date };
                if (textConverter.IsSuccess((TextConversionStatus)helper.InvokeByRef("ParseCore", ref paramsx, paramx))) {
                    date = (DateTime)paramsx[3];
                    paramx = new ParameterModifier(4);
                    paramx[3] = true;
                    paramsx = new object[] { date, format, false, errorText };
                    helper.InvokeByRef("ToStringCore", ref paramsx, paramx);
                    errorText = paramsx[3].ToString();
                }
            }
            else if (Utilities.ConvertToDateTime(value, out date, textConverter.LocaleCulture)) {
                var paramx = new ParameterModifier(4);
                paramx[3] = true;
                var paramsx = new object[] { date, format, false, errorText };
                helper.InvokeByRef("ToStringCore", ref paramsx, paramx);
                errorText = paramsx[3].ToString();
            }
            if (errorText == null) {
                errorText = textConverter.ErrorText;
            }
            return errorText;
        }

        /// <summary>
        /// Formats with the converter's DefaultFormat by calling its two-argument ToString through
        /// reflection.
        /// </summary>
        public string ToString2(object value) {
            var helper = new InvokeHelper(this);
            return helper.Invoke("ToString", value,
                (DateFormatType)helper.GetProperty("DefaultFormat")).ToString();
        }

        /// <summary>
        /// Reads a JSON date of the form /Date(ticks)/, with or without escaped slashes, into a
        /// DateTime after JsonUtility.UnquoteString. Any other shape, including null input, yields
        /// null.
        /// </summary>
        public static DateTime? Microsoft_SharePoint_JsonUtilities_JsonUtility_DeserializeDateTime(string serializedDate) {
            DateTime? value = null;

            if (serializedDate != null) {
                serializedDate = JsonUtility.UnquoteString(serializedDate);
                // The escaped form \/Date(...)\/ loses its first and last characters, which leaves
                // /Date(...)/.
                if (serializedDate.StartsWith(@"\/Date(", StringComparison.Ordinal)) {
                    serializedDate = serializedDate.Substring(1, serializedDate.Length - 2);
                }
                if (!serializedDate.StartsWith(@"/Date(", StringComparison.Ordinal)) {
                    return value;
                }
                try {
                    // Takes the characters between the six-character "/Date(" and the closing
                    // ")/", so "/Date(1000)/" yields 1000, which JsTicksToDateTicks then converts.
                    // Text that is not a plain long, or ticks out of range, leaves the result
                    // null.
                    var ticks = long.Parse(serializedDate.Substring(6, serializedDate.Length - 2 - 6));
                    ticks = JsonUtility.JsTicksToDateTicks(ticks);
                    value = new DateTime(ticks);
                }
                catch (ArgumentOutOfRangeException) {
                }
                catch (FormatException) {
                }
            }

            return value;
        }

        /// <summary>
        /// Sets the short date pattern and the thread culture, then tries Preparse, the Parnian
        /// analyser, DateTime parsing and CustomParse in turn. On Success, the result is truncated
        /// to the minute, given a default time, corrected for two-digit years and optionally
        /// constrained. On failure, it throws FormatException unless tryParse is set.
        /// </summary>
        [RiderOptions("o->IgnoreTryCatchBlocks")]
        [Rider("Microsoft.Office.Project.Conversion.DateConverter.ParseCore")]
        public TextConversionStatus ParseCore(string s, bool tryParse, MissingTimeAction missingTimeAction, out DateTime result) {
            result = DateTime.MinValue;
            TextConversionStatus success = TextConversionStatus.Success;
            var target = new InvokeHelper(this);
            TextConverter textConverter = (TextConverter)target.GetField("textConverter");

            // Set trace to true to log each parsing stage through Utils.TraceDebug.
            bool trace = false;
            if (trace) {
                Utils.TraceDebug("ParseCore:: s:{0}, LanguageCulture:{1}, Culture:'{2}' Calendar:{3}, ShortDatePatterb:{4}, ThreadCulture:{5}, ThreadCultureCalendar{6}",
                                            s, textConverter.LanguageCulture.LCID, textConverter.LocaleCulture.LCID,
                                            textConverter.DateFormat.Calendar.GetType().Name,
                                            textConverter.DateFormat.ShortDatePattern,
                                            CultureInfo.CurrentCulture.LCID,
                                            CultureInfo.CurrentCulture.DateTimeFormat.Calendar.GetType().Name
                                           );

            }

            // When the thread culture uses PersianCalendar but the converter's format does not,
            // FixPersianDateTimeFormat switches the converter's format first.
            if (CultureInfo.CurrentCulture.DateTimeFormat.Calendar.GetType() == typeof(PersianCalendar)) {
                if (textConverter.DateFormat.Calendar.GetType() != typeof(PersianCalendar)) {
                    if (trace) {
                        Utils.TraceDebug("Wrong Calendar on DateTimeFormatInfo. Now Fixing it");
                    }
                    PersianCalendarHelper.FixPersianDateTimeFormat(textConverter.DateFormat, true);
                }

                // These assignments change the converter's shared DateFormat, so the pattern stays
                // in place for later calls. A first slash past index 2 means a year-first input:
                // "1402/05/20" has its slash at index 4 and gets yyyy/MM/dd, while "20/05/1402"
                // keeps dd/MM/yyyy.
                textConverter.DateFormat.ShortDatePattern = "dd/MM/yyyy";
                if (s.IndexOf("/") > 2)
                    textConverter.DateFormat.ShortDatePattern = "yyyy/MM/dd";

                if (trace) {
                    Utils.TraceDebug("DateTimeFormat Fixed. Calendar:{0}, ShortDatePattern:{1}",
                                        textConverter.DateFormat.Calendar.GetType().Name,
                                        textConverter.DateFormat.ShortDatePattern);
                }

            }

            // Repeats the pattern choice for any converter already on PersianCalendar, whatever
            // the thread culture is.
            if (textConverter.DateFormat.Calendar.GetType() == typeof(PersianCalendar)) {
                if (trace) {
                    Utils.TraceDebug("This is Persian Calendar. Fixing Short Date Format");
                }

                textConverter.DateFormat.ShortDatePattern = "dd/MM/yyyy";
                if (s.IndexOf("/") > 2)
                    textConverter.DateFormat.ShortDatePattern = "yyyy/MM/dd";

                if (trace) {
                    Utils.TraceDebug("DateTimeFormat Fixed. Calendar:{0}, ShortDatePattern:{1}",
                                    textConverter.DateFormat.Calendar.GetType().Name,
                                    textConverter.DateFormat.ShortDatePattern);
                }
            }

            // The thread culture is switched to the converter's locale and is not restored, so
            // later code on the same thread also sees it.
            if (CultureInfo.CurrentCulture.LCID != textConverter.LocaleCulture.LCID) {
                if (trace) {
                    Utils.TraceDebug("CurrentCulture:{0} != textConverter.LocaleCulture:{1}. CurrentCulture will be set to textConverter.LocaleCulture.",
                        CultureInfo.CurrentCulture.LCID, textConverter.LocaleCulture.LCID);
                }
                Thread.CurrentThread.CurrentCulture = textConverter.LocaleCulture;
            }

            // Preparse returns the cleaned string and puts a status in paramsx[2]. A FormatError
            // there sends the input to CustomParse even when the later parsers succeed.
            object[] paramsx = new object[] { s, tryParse, success };
            s = (string)target.InvokeByRef("Preparse", ref paramsx);
            success = (TextConversionStatus)paramsx[2];

            bool parsed = false; CultureInfo cultureSpecified = default;

            if (trace) {
                Utils.TraceDebug("Start analyzing input date...");
            }
            string resultAsString = "";

            // Try to parse with Parnian
            parsed = Parnian.Library.PersianCulture.PersianCalendarHelper.AnalyzeDateString(s, textConverter.LocaleCulture, textConverter.LocaleCulture, ref result, ref resultAsString, ref cultureSpecified);
            if (trace && parsed) {
                Utils.TraceDebug("Parnian Successfully Parsed Date. Returned Date is'{0}'. Returned String :{1}", DateToString(result), resultAsString);
            }
            else {
                Utils.TraceDebug("Parnian AutoDateAnalyze Failed to parse.");
            }
            if (!parsed) {
                // The fallback tries the text as it is, then again with numerals normalized for
                // the locale. Only a FormatException from the second attempt marks FormatError.
                if (!DateTime.TryParse(s, textConverter.DateFormat, DateTimeStyles.NoCurrentDateDefault, out result)) {
                    s = Utilities.NormalizeNumbers(s, textConverter.LocaleCulture);

                    try {
                        result = DateTime.Parse(s, textConverter.DateFormat, DateTimeStyles.NoCurrentDateDefault);
                    }
                    catch (FormatException) {
                        success = TextConversionStatus.FormatError;
                    }
                }
            }  // end if parsed
            
            if (success == TextConversionStatus.FormatError) {
                if(trace)
                    Utils.TraceDebug("Calling Custom Parse");
                // CustomParse makes the last attempt, and its status replaces the current one.
                var pm = new object[] { s, tryParse, result };
                success = (TextConversionStatus)target.InvokeByRef("CustomParse", ref pm);
                result = (DateTime)pm[2];
            }
            if (success == TextConversionStatus.Success) {
                if (trace)
                {
                    Utils.TraceDebug("Parse is successfull Now Adding Time");
                }
                // Truncates to whole minutes, so seconds and sub-seconds never survive a successful
                // parse.
                result = new DateTime(result.Ticks - (result.Ticks % TimeSpan.TicksPerMinute));
                // A value with no time of day gets the configured default start or finish time.
                // That happens only when the text has no time separator and no AM/PM designator,
                // so an explicit "20/05/1402 00:00" stays at midnight.
                if (result.Date == result) {
                    bool hasTimeData = false;
                    s = s.ToLower(textConverter.LocaleCulture);
                    if (s.Contains(textConverter.DateFormat.TimeSeparator)) {
                        hasTimeData = true;
                    }
                    else if (!string.IsNullOrEmpty(textConverter.DateFormat.AMDesignator) && s.Contains(textConverter.DateFormat.AMDesignator.ToLower(textConverter.LocaleCulture))) {
                        hasTimeData = true;
                    }
                    else if (!string.IsNullOrEmpty(textConverter.DateFormat.PMDesignator) && s.Contains(textConverter.DateFormat.PMDesignator.ToLower(textConverter.LocaleCulture))) {
                        hasTimeData = true;
                    }
                    if (!hasTimeData) {
                        if (missingTimeAction == MissingTimeAction.Start) {
                            // DateDefaultStartSecs counts seconds after midnight; for example,
                            // 28800 would give 08:00.
                            result = result.AddSeconds(textConverter.Configuration.DateDefaultStartSecs);
                        }
                        else if (missingTimeAction == MissingTimeAction.Finish) {
                            result = result.AddSeconds(textConverter.Configuration.DateDefaultFinishSecs);
                        }
                    }
                }

                if (trace)
                {
                    Utils.TraceDebug("Now checking 2 Digit Year s:{0}, result.Year:{1}", s, textConverter.DateFormat.Calendar.GetYear(result));
                }
                // When the text does not contain the year as written in the converter's calendar,
                // the year is read as two digits. Values 84 to 99 map to 1984 to 1999 and any
                // other value maps to 2000 to 2099, so "1/2/90" ends in 1990 and "1/2/05" in 2005.
                // The year 1402 in "1402/05/20" is found, so that input is left alone.
                if (!s.Contains(textConverter.DateFormat.Calendar.GetYear(result).ToString(textConverter.LocaleCulture))) {
                    if (trace)
                        Utils.TraceDebug("Fixing 2 Digit Years");
                    var twoDigitYear = result.Year % 100;
                    var fullYear = ((twoDigitYear >= 84) && (twoDigitYear <= 99)) ? 1900 + twoDigitYear : 2000 + twoDigitYear;
                    if (result.Year != fullYear) {
                        // Building the corrected date can throw, for example when February 29 is
                        // moved to a non-leap year. With tryParse set that becomes FormatError;
                        // otherwise the exception escapes.
                        if (tryParse) {
                            try {
                                result = new DateTime(fullYear, result.Month, result.Day, result.Hour, result.Minute, result.Second, result.Millisecond);
                            }
                            catch (Exception) {
                                success = TextConversionStatus.FormatError;
                            }
                        }
                        else {
                            result = new DateTime(fullYear, result.Month, result.Day, result.Hour, result.Minute, result.Second, result.Millisecond);
                        }
                    }
                }
                
            }
            else if (!tryParse) {
                if (trace) {
                    Utils.TraceDebug("Throwing Exception");
                }
                // Reached only when no stage produced Success; callers with tryParse set get the
                // failing status back instead.
                throw new FormatException();
            }
            if (trace)
                Utils.TraceDebug("Just after Label 0292. result is {0}", DateToString(result));

            // ConstrainToProjectRange is read only when `this` is a DateConverter; otherwise no
            // constraint applies.
            DateConverter thisObj = (object)this as DateConverter;
            bool constrainToProjectRange = thisObj != null ? thisObj.ConstrainToProjectRange : false;
            if (constrainToProjectRange && success == TextConversionStatus.Success)
            {
                if (trace)
                    Utils.TraceDebug("Calling ConstrainDateTime. Result:{0}", DateToString(result));
                bool constrained = true;
                // A date that ConstrainDateTime cannot fit turns the status into
                // ErrorInConstraint, while result keeps whatever ConstrainDateTime returned.
                result = Utilities.ConstrainDateTime(result, ref constrained);
                if (!constrained)
                {
                    if(trace)
                        Utils.TraceDebug("ConstrainDateTime. Failed");
                    success = TextConversionStatus.ErrorInConstraint;
                }
            }
            if (trace)
            {
                Utils.TraceDebug("Returning Success:{0}, Result:{1}", success.ToString(), DateToString(result));
            }
            return success;
        }

        /// <summary>
        /// Builds a trace string showing the short date together with its Persian and Gregorian
        /// year/month/day.
        /// </summary>
        private string DateToString(DateTime dt)
        {
            PersianCalendar pc = new PersianCalendar();
            GregorianCalendar ec = new GregorianCalendar();
            string result = String.Format("ShortDate {0} Persian :{1}/{2}/{3} Gregorian:{4}/{5}/{6}",
                dt.ToShortDateString(),
                pc.GetYear(dt), pc.GetMonth(dt), pc.GetDayOfMonth(dt),
                ec.GetYear(dt), ec.GetMonth(dt), ec.GetDayOfMonth(dt)
                );
            return result;
        }

        /// <summary>
        /// A Persian culture built by FixPersianCulture on first access and then shared by every
        /// instance; only TryAutoParseDate reads it.
        /// </summary>
        private static CultureInfo m_FixedPersianCultureInfo;
        private static CultureInfo PersianCulture {
            get {
                if (m_FixedPersianCultureInfo == null) {
                    var fa = new CultureInfo(1065, false);
                    
                    m_FixedPersianCultureInfo = global::BlueRider.Sharepoint.PersianCalendarHelper.FixPersianCulture(fa, true);
                }
                return m_FixedPersianCultureInfo;
            }
        }

        /// <summary>
        /// Copies the caller's short and long date patterns onto the cached Persian format, so the
        /// shared culture keeps them afterwards. It returns true, with result set to the current
        /// time and resultAsString empty.
        /// </summary>
        public bool TryAutoParseDate(string s, DateTimeFormatInfo dti, out DateTime result, out string resultAsString) {
            var dataReturned = true;
            DateTime parsedDate;
            var persianDateTimeFormat = PersianCulture.DateTimeFormat;
            bool trace = true;
            if (trace) {
                
                Utils.TraceDebug("TryAutoParseDate. s:{0}, Calendar:{1}, ShortDateFormat:{2} LongDatePattern",
                    s, dti.Calendar.GetType().Name, dti.ShortDatePattern, dti.LongDatePattern);
            }
            persianDateTimeFormat.ShortDatePattern = dti.ShortDatePattern;
            persianDateTimeFormat.LongDatePattern = dti.LongDatePattern;
            
            DateTime.TryParse(s, persianDateTimeFormat, DateTimeStyles.NoCurrentDateDefault, out parsedDate);
            result = DateTime.Now;
            resultAsString = "";
            return dataReturned;
        }

        /// <summary>
        /// Builds the hook list for the Project Server shared assembly, pairing seven DateConverter
        /// members with their replacements here. Parse and Format each have two hooked overloads,
        /// and for those the replacement definition is also passed when describing the target.
        /// </summary>
        public static TargetAssembly GetTargetModule()
        {
            TargetAssembly targetAssembly = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_Shared);
            targetAssembly.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "ToStringCore"),
                new ManagedMethodDef(typeof(_DateConverter), "ToStringCore"));


            var parse1Replacement = new ManagedMethodDef(typeof(_DateConverter), "Parse1");
            targetAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "Parse",
                parse1Replacement), parse1Replacement);

            var parse2Replacement = new ManagedMethodDef(typeof(_DateConverter), "Parse2");
            targetAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "Parse",
                parse2Replacement), parse2Replacement);

            targetAssembly.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "TryParseReturnStatus"),
                new ManagedMethodDef(typeof(_DateConverter), "TryParseReturnStatus"));


            var format1Replacement = new ManagedMethodDef(typeof(_DateConverter), "Format1");
            targetAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "Format",
                format1Replacement), format1Replacement);

            var format2Replacement = new ManagedMethodDef(typeof(_DateConverter), "Format2");
            targetAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "Format",
                format2Replacement), format2Replacement);

            targetAssembly.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.Project.Conversion.DateConverter", "ParseCore"),
                new ManagedMethodDef(typeof(_DateConverter), "ParseCore"));

            return targetAssembly;
        }
    }
}
