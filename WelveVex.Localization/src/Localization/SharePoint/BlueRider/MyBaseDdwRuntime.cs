/*
 * Replaces the date helpers of the list-view data runtime. GetDateTime parses a date string,
 * trying a Persian parse first when the current culture is 1065, and FormatDate uses its result to
 * produce standard .NET formats. FormatDateTime parses with the invariant culture and formats with
 * a culture taken from this class's own cache. FixCultureInfo reaches the server's private static
 * culture table through the reflection helper, adds missing cultures to it and rewrites the 1065
 * patterns in place. GetTargetModule says which server methods are replaced.
 */
using System;
using System.Collections;
using System.Globalization;
using WelveVex.BlueRider.Attributes;
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.SharePoint.BlueRider
{
    /// <summary>
    /// This replaces the data view runtime's date helpers used when formatting list views.
    /// </summary>
    public class MyBaseDdwRuntime
    {
        /// <summary>
        /// Keys are boxed long LCIDs, so every lookup must also pass a long; an int key with the
        /// same number would not match an existing entry.
        /// </summary>
        private static Hashtable DDWRTcultureInfoTable = Hashtable.Synchronized(new Hashtable());

        [Rider("Microsoft.SharePoint.WebPartPages.BaseDdwRuntime.GetDateTime")]
        public DateTime GetDateTime(string theDate)
        {
            try
            {
                // The Persian parse is tried only when the thread's current culture is 1065; every
                // other culture goes straight to the invariant parse below.
                if (CultureInfo.CurrentCulture.LCID == 1065L)
                {
                    // The FixCultureInfo culture is taken from the server's shared table, and its
                    // patterns are rewritten in place for 1065.
                    DateTimeFormatInfo dateTimeFormat = MyBaseDdwRuntime.FixCultureInfo(1065L).DateTimeFormat;
                    // If the 1065 culture from the shared table does not use the Persian calendar,
                    // the Persian parse is skipped.
                    if (dateTimeFormat.Calendar.GetType() == typeof(PersianCalendar))
                    {
                        // Parse errors in the Persian path are swallowed, so the code falls
                        // through to the invariant parse.
                        return DateTime.Parse(theDate, MyBaseDdwRuntime.FixCultureInfo(1065L)).ToUniversalTime().ToLocalTime();
                    }
                }
            }
            catch
            {
            }
            DateTime result;
            try
            {
                // The round trip through UTC returns the value as local time with Kind set to
                // Local. Only FormatException is caught, so a null string throws
                // ArgumentNullException to the caller.
                result = DateTime.Parse(theDate, CultureInfo.InvariantCulture).ToUniversalTime().ToLocalTime();
            }
            catch (FormatException)
            {
                // Text that cannot be parsed becomes the current time and does not throw.
                result = DateTime.Now;
            }
            return result;
        }

        [Rider("Microsoft.SharePoint.WebPartPages.BaseDdwRuntime.FormatDate")]
        public string Microsoft_SharePoint_WebPartPages_BaseDdwRuntime_FormatDate(string stringDate, long lcid, long formatFlag)
        {
            // An empty or null date returns an empty string before any parsing.
            if (string.IsNullOrEmpty(stringDate))
            {
                return string.Empty;
            }
            try
            {
                // An unparseable string does not fail here; it becomes the current time, so the
                // current time is what gets formatted.
                DateTime theDate = this.GetDateTime(stringDate);
                string str = string.Empty;
                // The flag values map to standard .NET format strings. Any other flag falls
                // through to the fixed parse below.
                switch (formatFlag)
                {
                    case 1L:
                        str = "d";
                        break;
                    case 3L:
                        str = "D";
                        break;
                    case 4L:
                        str = "t";
                        break;
                    case 5L:
                        str = "g";
                        break;
                    case 7L:
                        str = "f";
                        break;
                    case 12L:
                        str = "T";
                        break;
                    case 13L:
                        str = "G";
                        break;
                    case 15L:
                        str = "F";
                        break;
                }
                // An empty format string means the flag had no mapping.
                if (str.Length != 0)
                {
                    CultureInfo cultureInfo = MyBaseDdwRuntime.FixCultureInfo(lcid);
                    if (cultureInfo == null)
                    {
                        cultureInfo = new CultureInfo((int)lcid);
                        MyBaseDdwRuntime.DDWRTcultureInfoTable[lcid] = cultureInfo;
                    }
                    // Formatting uses the 1065 patterns from FixCultureInfo, so flag 3 ("D") gives
                    // the numeric "dd/MM/yyyy" form for Persian.
                    return theDate.ToString(str, cultureInfo);
                }
            }
            catch (Exception)
            {
                // Any exception in parsing, culture lookup or formatting gives an empty string.
                return string.Empty;
            }
            // The fixed layout is "yyyy-MM-ddTHH:mm", which needs at least 16 characters. For
            // example, "2020-03-05T14:07" gives "3/5/2020 2:07 PM".
            if (stringDate.Length < 16)
            {
                return string.Empty;
            }
            int year = 0;
            int month = 0;
            int day = 0;
            int hour = 0;
            int minute = 0;
            int position = 0;
            // These conversions are outside the try block, so a non-numeric field throws
            // FormatException to the caller. Each position skips one separator: year at 0 to 3,
            // month at 5 and 6, day at 8 and 9, hour at 11 and 12, minute at 14 and 15.
            year = Convert.ToInt16(stringDate.Substring(0, 4));
            position += 5;
            month = Convert.ToInt16(stringDate.Substring(position, 2));
            position += 3;
            day = Convert.ToInt16(stringDate.Substring(position, 2));
            position += 3;
            hour = Convert.ToInt16(stringDate.Substring(position, 2));
            position += 3;
            minute = Convert.ToInt16(stringDate.Substring(position, 2));
            // Month and day are written without padding, so month "03" becomes "3".
            string formatted = month + "/" + day + "/" + year + " ";
            // Hour 0 becomes 12 AM, and hour 12 stays 12 PM.
            if (hour < 12)
            {
                if (hour == 0)
                {
                    hour = 12;
                }
                formatted = formatted + hour + ":";
                if (minute < 10)
                {
                    formatted += "0";
                }
                return formatted + minute + " AM";
            }
            // Hours 13 to 23 become 1 to 11, and hour 12 is left as is.
            if (hour > 12)
            {
                hour -= 12;
            }
            formatted = formatted + hour + ":";
            if (minute < 10)
            {
                formatted += "0";
            }
            return formatted + minute + " PM";
        }

        [Rider("Microsoft.SharePoint.WebPartPages.BaseDdwRuntime.FormatDateTime")]
        public string Microsoft_SharePoint_WebPartPages_BaseDdwRuntime_FormatDateTime(string stringDate, long lcid, string formatString)
        {
            string result;
            try
            {
                if (string.IsNullOrEmpty(stringDate))
                {
                    result = string.Empty;
                }
                else
                {
                    // This calls DateTime.Parse with the invariant culture, not GetDateTime, so
                    // there is no Persian path, and an unparseable date gives an empty result
                    // rather than the current time.
                    DateTime dateTime = DateTime.Parse(stringDate, CultureInfo.InvariantCulture).ToUniversalTime().ToLocalTime();
                    // A null format string throws here and is turned into an empty result by the
                    // catch below.
                    if (formatString.Length == 0)
                    {
                        result = string.Empty;
                    }
                    else
                    {
                        // The culture comes from this class's own table, not from FixCultureInfo,
                        // so the 1065 pattern rewrite is not applied here.
                        CultureInfo cultureInfo = (CultureInfo)MyBaseDdwRuntime.DDWRTcultureInfoTable[lcid];
                        if (cultureInfo == null)
                        {
                            cultureInfo = new CultureInfo((int)lcid);
                            MyBaseDdwRuntime.DDWRTcultureInfoTable[lcid] = cultureInfo;
                        }
                        result = dateTime.ToString(formatString, cultureInfo);
                    }
                }
            }
            catch (Exception)
            {
                result = string.Empty;
            }
            return result;
        }

        private static CultureInfo FixCultureInfo(long lcid)
        {
            // The assembly of a known public type is used to locate the server's private culture
            // table.
            Type type = Type.GetType("Microsoft.SharePoint.WebPartPages.BaseDdwRuntime," + typeof(Microsoft.SharePoint.DefaultItemOpen).Assembly.FullName);
            // A null instance with an explicit type makes the helper reach static members only.
            global::BlueRider.Sharepoint.InvokeHelper helper = new global::BlueRider.Sharepoint.InvokeHelper(null, type);
            // The "as" cast gives null if the field is missing or holds something other than a
            // Hashtable, which leads to the current-culture fallback.
            Hashtable cultureInfoTable = helper.StaticGetField("cultureInfoTable") as Hashtable ;
            if (cultureInfoTable != null)
            {
                CultureInfo cultureInfo = (CultureInfo)cultureInfoTable[lcid];
                if (cultureInfo == null)
                {
                    // Passing false ignores the machine user's overrides, so every thread sees the
                    // same built-in settings.
                    cultureInfo = new CultureInfo((int)lcid, false);
                    // Only the write is locked; the lookup above reads without the lock.
                    lock (cultureInfoTable.SyncRoot)
                        cultureInfoTable[lcid] = cultureInfo;
                }
                // For 1065 the long date pattern is also set to the short numeric form. This
                // happens on every call to the shared instance.
                if (lcid == 1065L)
                {
                    cultureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
                    cultureInfo.DateTimeFormat.LongDatePattern = "dd/MM/yyyy";
                    cultureInfo.DateTimeFormat.YearMonthPattern = "MMMM yyyy";
                }
                return cultureInfo;
            }
            // If the table cannot be read, the current culture is returned and nothing is cached.
            return CultureInfo.CurrentCulture;
        }

        public static TargetAssembly GetTargetModule()
        {
            // The target assembly is named by the full name of the assembly that holds a known
            // public type.
            TargetAssembly module = new TargetAssembly(typeof(Microsoft.SharePoint.DefaultItemOpen).Assembly.FullName);
            // Only GetDateTime is registered in this module; the other Rider-marked methods here
            // are not added.
            module.AddTargetHook(
                new ManagedMethodDef("Microsoft.SharePoint.WebPartPages.BaseDdwRuntime", "GetDateTime"),
                new ManagedMethodDef(typeof(MyBaseDdwRuntime), "GetDateTime"));
            return module;
        }



    }
}
