/*
 * Calls SharePoint, InfoPath and web part date code after activation. Hijri arithmetic,
 * DateOptions, InfoPath's DateFormattingInfo and CultureDataBuilder, the data view runtime and the
 * date filter web part must read and write Persian dates for fa-IR. Other calendars and cultures
 * keep their own. The last test shows how the DateFormatInfoOverride setting selects the
 * DateTimeFormatInfo hooks, checked both in-process and through a separate run of the test
 * executable.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using BlueRider.Sharepoint;
using Microsoft.Office.InfoPath.Server.Controls;
using Microsoft.Office.InfoPath.Server.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using WelveVex.HookingLibrary;
using WelveVex.Localization.NetFramework;
using Xunit;

namespace WelveVex.Tests
{
    /// <summary>
    /// SharePoint's and InfoPath's own methods, called after the SharePoint localizer was
    /// injected.
    /// </summary>
    public class SharePointTests
    {
        /// <summary>
        /// Built once and shared by the tests that set it as the thread culture or place it in a
        /// runtime culture table.
        /// </summary>
        private static readonly CultureInfo Persian = PersianCalendarHelper.SetPersianCalendar(new CultureInfo("fa-IR"), new DateTimeFormatInfo());

        public SharePointTests()
        {
            Hosted.Activate();
        }

        [Fact]
        public void Hijri_arithmetic_follows_the_Persian_leap_years()
        {
            // 1399 is a Persian leap year, so month 12 has 30 days, while 1400 is not and has 29.
            // Months 1 to 6 have 31 days and months 7 to 11 have 30.
            Assert.Equal(30, HijriCalendarImpl.DaysInMonth(1399, 12, 0, 0));
            Assert.Equal(29, HijriCalendarImpl.DaysInMonth(1400, 12, 0, 0));
            Assert.Equal(31, HijriCalendarImpl.DaysInMonth(1400, 6, 0, 0));
            Assert.Equal(30, HijriCalendarImpl.DaysInMonth(1400, 7, 0, 0));
            SimpleDate leapDay = new SimpleDate(1400, 12, 30);
            // 1400/12/30 therefore does not exist and must be rejected as a local date.
            Assert.False(SPIntlCal.IsLocalDateValid(SPCalendarType.Hijri, ref leapDay, 0));
        }

        [Fact]
        public void DateOptions_of_fa_IR_use_the_Persian_calendar()
        {
            DateOptions options = new DateOptions("fa-IR", SPCalendarType.Gregorian);
            // SetCalendarTypeFromCulture moves an fa-IR option from Gregorian to Hijri, and its
            // culture then carries a PersianCalendar.
            options.SetCalendarTypeFromCulture();
            Assert.Equal(SPCalendarType.Hijri, options.CalendarType);
            Assert.IsType<PersianCalendar>(options.Culture.Calendar);

            options = new DateOptions("fa-IR", SPCalendarType.Hijri);
            Assert.IsType<PersianCalendar>(options.Culture.DateTimeFormat.Calendar);
            Assert.Equal("fa-IR", options.Lang);
            // A valid day-first date selects 1402/5/20. Unparsable text and the nonexistent
            // 1400/12/30 both fall back to Today.
            options.ParseSelectedDate("20/05/1402");
            Assert.Equal(new SimpleDate(1402, 5, 20), options.SelectedDate);
            options.ParseSelectedDate("next tuesday");
            Assert.Equal(options.Today, options.SelectedDate);
            options.ParseSelectedDate("30/12/1400");
            Assert.Equal(options.Today, options.SelectedDate);

            // The constructor with true as the third argument parses Gregorian ISO text and still
            // stores the Persian date, so 2023-08-11 becomes 1402/5/20.
            DateOptions iso = new DateOptions("fa-IR", SPCalendarType.Hijri, true);
            iso.ParseSelectedDate("2023-08-11");
            Assert.Equal(new SimpleDate(1402, 5, 20), iso.SelectedDate);

            // Other calendars keep their own dates when the .NET parser reads the text.
            DateOptions thai = new DateOptions("th-TH", SPCalendarType.Thai);
            // 2566 is the Thai Buddhist year for 2023, and it is kept as is rather than converted.
            thai.ParseSelectedDate("11/8/2566 10:00");
            Assert.Equal(new SimpleDate(2566, 8, 11), thai.SelectedDate);
        }

        [Fact]
        public void InfoPath_reads_and_writes_Persian_dates()
        {
            // LCID 1065 with the Hijri calendar type resolves to fa-IR with a PersianCalendar.
            // With the Gregorian type, the same LCID keeps a GregorianCalendar.
            CultureInfo culture = DateFormattingInfo.GetCultureInfoFromLCIDAndCalendarType(1065, SPCalendarType.Hijri);
            Assert.Equal("fa-IR", culture.Name);
            Assert.IsType<PersianCalendar>(culture.DateTimeFormat.Calendar);
            Assert.IsType<GregorianCalendar>(DateFormattingInfo.GetCultureInfoFromLCIDAndCalendarType(1065, SPCalendarType.Gregorian).DateTimeFormat.Calendar);

            DateFormattingInfo date = new DateFormattingInfo(1065, SPCalendarType.Hijri, 1, "dd/MM/yyyy");
            // Unformat returns ISO Gregorian text. Day-first Persian input with ASCII or Persian
            // digits maps to 2023-08-11, ISO input passes through, and text that is no date comes
            // back unchanged.
            Assert.Equal("2023-08-11", date.Unformat("20/05/1402"));
            Assert.Equal("2023-08-11", date.Unformat("۲۰/۵/۱۴۰۲"));
            Assert.Equal("2023-08-11", date.Unformat("2023-08-11"));
            Assert.Equal("not a date", date.Unformat("not a date"));

            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            object[] args = { culture, writer, null };
            // Generate is a private static method that writes a culture data script. The third
            // argument returns the script variable name, and the asserts check the Persian month
            // names, the short date format and the PersianCalendar type in the output.
            new InvokeHelper(null, typeof(CultureDataBuilder)).InvokeStaticByRef("Generate", ref args);
            // Flushes the writer before the stream is read, so that its buffered text is included.
            writer.Flush();
            string script = Encoding.UTF8.GetString(stream.ToArray());
            Assert.Equal("dateTime1065", args[2]);
            Assert.Contains("var dateTime1065=new Object;", script);
            Assert.Contains("\"فروردین\",\"اردیبهشت\"", script);
            Assert.Contains("dateTime1065.formatShortDate=\"dd/MM/yyyy\";", script);
            Assert.Contains("dateTime1065.CalendarType=\"System.Globalization.PersianCalendar\";", script);
        }

        [Fact]
        public void Data_view_reads_Persian_dates_under_fa_IR()
        {
            // The runtime's static culture table is keyed by long LCID. Storing the Persian
            // culture under 1065L makes lookups for that LCID get the Persian-calendar culture,
            // and it stays there for the rest of the process.
            Hashtable cultures = (Hashtable)new InvokeHelper(null, typeof(BaseDdwRuntime)).StaticGetField("cultureInfoTable");
            cultures[1065L] = Persian;
            BaseDdwRuntime runtime = new BaseDdwRuntime();
            // FormatDate writes with LCID 1033, so the expected text is the en-US short date of
            // 2023-08-11. This holds whether the input is Persian text under fa-IR or ISO text
            // under en-GB.
            string expected = new DateTime(2023, 8, 11).ToString("d", new CultureInfo(1033));
            Hosted.InCulture(new CultureInfo("fa-IR"), () =>
                Assert.Equal(expected, runtime.FormatDate("1402/05/20", 1033, 1)));
            Hosted.InCulture(new CultureInfo("en-GB"), () =>
            {
                Assert.Equal(expected, runtime.FormatDate("2023-08-11T10:00:00", 1033, 1));
                // Text that is no date yields the current time, so the result is checked against
                // the last minute.
                Assert.InRange(runtime.GetDateTime("not a date"), DateTime.Now.AddMinutes(-1), DateTime.Now);
            });
        }

        [Fact]
        public void Date_filter_writes_the_selected_date_in_the_current_calendar()
        {
            InvokeHelper part = new InvokeHelper(new DateFilterWebPart());
            // With no date picked there are no selected values, and the method returns null.
            Assert.Null(part.Invoke("GetUserSelectedValues"));
            ((DateTimeControl)part.GetField("datePicker")).SelectedDate = new DateTime(2023, 8, 11);
            // Under the Persian culture the selected date is written as 1402-05-20. Under the
            // invariant culture, a date with a time keeps its Gregorian form with seconds.
            Hosted.InCulture(Persian, () =>
                Assert.Equal(new[] { "1402-05-20" }, (string[])part.Invoke("GetUserSelectedValues")));
            ((DateTimeControl)part.GetField("datePicker")).SelectedDate = new DateTime(2023, 8, 11, 14, 30, 0);
            Hosted.InCulture(CultureInfo.InvariantCulture, () =>
                Assert.Equal(new[] { "2023-08-11 14:30:00" }, (string[])part.Invoke("GetUserSelectedValues")));
        }

        [Fact]
        public void DateFormatInfoOverride_chooses_the_date_format_hooks()
        {
            HookingSettings settings = HookingInstance.CurrentInstance.HookingConfig.Settings;
            try
            {
                // Surrounding spaces are tolerated: ' 1 ' yields one hook and '7' none. The
                // setting is reset to '0' in finally because the settings object belongs to the
                // shared hooking instance.
                settings.DateFormatInfoOverride = " 1 ";
                Assert.Single(_DateTimeFormatInfo.GetTargetModule().Hooks);
                settings.DateFormatInfoOverride = "7";
                Assert.Empty(_DateTimeFormatInfo.GetTargetModule().Hooks);
            }
            finally
            {
                settings.DateFormatInfoOverride = "0";
            }

            string output;
            // Runs the test executable with '2' and then with '0'. Each run must exit with 0 and
            // print three formats joined by '|', and all three are empty under '0'.
            Assert.Equal(0, Hosted.Run("WelveVex.Tests.exe", "2", out output));
            Assert.Equal("dddd dd MM yyyy|MMMM yyyy|dd/MM/yyyy", output.Trim());
            Assert.Equal(0, Hosted.Run("WelveVex.Tests.exe", "0", out output));
            Assert.Equal("||", output.Trim());
        }
    }
}
