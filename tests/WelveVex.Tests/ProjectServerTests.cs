/*
 * Calls Project Server's DateConverter, PJContext and authentication module after activation. The
 * tests check that fa-IR text and contexts use the Persian calendar, while other locales and
 * Gregorian users keep their behaviour. Each test instance activates the hooks in its constructor.
 * Parsing is checked under the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using BlueRider.Sharepoint;
using Microsoft.Office.Project.Conversion;
using Microsoft.Office.Project.Data;
using Microsoft.Office.Project.PWA;
using Microsoft.SharePoint;
using WelveVex.Localization.ProjectServer;
using Xunit;

namespace WelveVex.Tests
{
    /// <summary>
    /// Project Server's own conversion and context methods, called after the Project Server
    /// localizer was injected.
    /// </summary>
    public class ProjectServerTests
    {
        /// <summary>
        /// 2023-08-11 is 1402/05/20 in the Persian calendar, the date that every Persian string
        /// below encodes.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2023, 8, 11);

        public ProjectServerTests()
        {
            Hosted.Activate();
        }

        private static DateConverter Converter(string locale)
        {
            // Passes the same culture twice, so both cultures of the TextConverter match the
            // requested locale.
            return new DateConverter(new TextConverter(new CultureInfo(locale), new CultureInfo(locale)));
        }

        [Fact]
        public void DateConverter_writes_and_reads_Persian_dates()
        {
            DateConverter converter = Converter("fa-IR");
            // For fa-IR the requested pattern is ignored. Both 'mm/dd/yyyy' and 'dddd' come out
            // year first with an unpadded month and day, as 1402/5/20.
            Assert.Equal("1402/5/20", converter.Format(Day, "mm/dd/yyyy"));
            Assert.Equal("1402/5/20", converter.Format(Day, "dddd", 1, 1));
            Hosted.InCulture(CultureInfo.InvariantCulture, () =>
            {
                DateTime result;
                // Parsing accepts both year-first and day-first order. Text without a time gets
                // 08:00 with Start and with the default Parse, and 17:00 with Finish. A written
                // time such as 14:30 wins over Finish, giving Day plus 14.5 hours. Persian digits
                // parse like ASCII ones.
                Assert.Equal(TextConversionStatus.Success, converter.TryParseReturnStatus("1402/05/20", MissingTimeAction.Start, out result));
                Assert.Equal(Day.AddHours(8), result);
                Assert.Equal(TextConversionStatus.Success, converter.TryParseReturnStatus("20/05/1402", MissingTimeAction.Finish, out result));
                Assert.Equal(Day.AddHours(17), result);
                Assert.Equal(Day.AddHours(8), converter.Parse("20/05/1402"));
                Assert.Equal(Day.AddHours(14.5), converter.Parse("۱۴۰۲/۰۵/۲۰ 14:30", MissingTimeAction.Finish));
            });
        }

        [Fact]
        public void DateConverter_keeps_its_own_rules_for_other_locales()
        {
            DateConverter converter = Converter("en-US");
            // Worked example for 14:05 on 2023-08-11: yyyy gives 2023, q gives quarter 3 for
            // August, mm/dd gives 08/11 and h:n gives 14:5, so minutes are not padded.
            Assert.Equal("2023 3 08/11 14:5", converter.Format(Day.AddHours(14).AddMinutes(5), "yyyy q mm/dd h:n"));
            // The last day of the week that January 1 starts is still in week 1; hh is 24-hour as h.
            Assert.Equal("1 14", converter.Format(new DateTime(2023, 1, 7, 14, 0, 0), "ww hh"));
            Hosted.InCulture(CultureInfo.InvariantCulture, () =>
            {
                DateTime result;
                Assert.Equal(TextConversionStatus.Success, converter.TryParseReturnStatus("8/11/2023", MissingTimeAction.Start, out result));
                Assert.Equal(Day.AddHours(8), result);
                // A well-formed date in 1980 is refused with ErrorInConstraint rather than
                // FormatError, so the converter rejects some dates that parse.
                Assert.Equal(TextConversionStatus.ErrorInConstraint, converter.TryParseReturnStatus("1/1/1980", MissingTimeAction.None, out result));
            });
        }

        [Fact]
        public void DateConverter_reports_text_that_does_not_parse()
        {
            DateConverter converter = Converter("fa-IR");
            Hosted.InCulture(CultureInfo.InvariantCulture, () =>
            {
                DateTime result;
                // On failure TryParseReturnStatus leaves result at DateTime.MinValue. Parse throws
                // FormatException for the same text and for empty text.
                Assert.Equal(TextConversionStatus.FormatError, converter.TryParseReturnStatus("someday", MissingTimeAction.Start, out result));
                Assert.Equal(DateTime.MinValue, result);
                Assert.Throws<FormatException>(() => converter.Parse("someday"));
                Assert.Throws<FormatException>(() => converter.Parse(""));
            });
        }

        [Fact]
        public void ToStringCore_writes_the_bad_dates_as_empty_text()
        {
            // ToStringCore is private, so it is invoked by reflection. The fourth argument is the
            // output string, read back from args after the call.
            InvokeHelper converter = new InvokeHelper(Converter("fa-IR"));
            // Both bad-date constants count as success and produce empty text instead of a Persian
            // date.
            foreach (DateTime bad in new[] { Constants.BadDate, Constants.BadDate2 })
            {
                object[] args = { bad, DateFormatType.ShortDate, false, null };
                Assert.Equal(TextConversionStatus.Success, converter.InvokeByRef("ToStringCore", ref args));
                Assert.Equal("", args[3]);
            }
            object[] day = { Day, DateFormatType.ShortDate, false, null };
            converter.InvokeByRef("ToStringCore", ref day);
            // Unlike Format, this path writes day first with padded fields, so 2023-08-11 becomes
            // 20/05/1402.
            Assert.Equal("20/05/1402", day[3]);
        }

        [Fact]
        public void PJContext_locale_follows_the_calendar_type_and_passes_the_Gregorian_check()
        {
            // With locale 1065 and calendar type 6, the test only passes if
            // PerformGregorianCalendarCheck returns normally.
            PJContext persian = new PJContext(new SPRegionalSettings { LocaleId = 1065, CalendarType = 6 });
            PJUtility.PerformGregorianCalendarCheck(persian);

            // With calendar type 1 the locale keeps LCID 1065 but takes the 1033 short date
            // pattern and a Gregorian calendar. Locale 2057 stays en-GB even with calendar type 6.
            CultureInfo gregorian = new PJContext(new SPRegionalSettings { LocaleId = 1065, CalendarType = 1 }).LocaleCulture;
            Assert.Equal(1065, gregorian.LCID);
            Assert.Equal(new CultureInfo(1033).DateTimeFormat.ShortDatePattern, gregorian.DateTimeFormat.ShortDatePattern);
            Assert.IsType<GregorianCalendar>(gregorian.DateTimeFormat.Calendar);
            Assert.Equal("en-GB", new PJContext(new SPRegionalSettings { LocaleId = 2057, CalendarType = 6 }).LocaleCulture.Name);
        }

        [Fact]
        public void A_page_request_of_a_Gregorian_user_gets_a_Gregorian_culture()
        {
            // Builds a page request whose SPWeb has calendar type 1 and sets it into the
            // application's private context field. The current culture starts Persian, so the
            // handler's switch to a Gregorian calendar is visible.
            HttpContext context = new HttpContext(new HttpRequest("", "http://portal/pwa", ""), new HttpResponse(new StringWriter()));
            context.Handler = new Page();
            context.Items["SPWeb"] = new SPWeb { RegionalSettings = new SPRegionalSettings { LocaleId = 1065, CalendarType = 1 } };
            HttpApplication application = new HttpApplication();
            new InvokeHelper(application).SetField("context", context);
            HttpContext.Current = context;
            try
            {
                Hosted.InCulture(PersianCalendarHelper.SetPersianCalendar(new CultureInfo("fa-IR"), new DateTimeFormatInfo()), () =>
                {
                    new InvokeHelper(new _PwaAuthenticationModule()).Invoke("Application_PreRequestExecuteAppHandler", application, EventArgs.Empty);
                    Assert.IsType<GregorianCalendar>(CultureInfo.CurrentCulture.DateTimeFormat.Calendar);
                });
            }
            finally
            {
                // Clears the static HttpContext.Current so that later tests in the process do not
                // see this request.
                HttpContext.Current = null;
            }
        }
    }
}
