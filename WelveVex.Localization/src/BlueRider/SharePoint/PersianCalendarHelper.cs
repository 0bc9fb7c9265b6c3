using System.Globalization;
using System.Reflection;
using FixPersianLocale;

namespace BlueRider.Sharepoint
{
    /// <summary>
    /// Puts cultures and date formats on the Persian calendar, with Persian day and month names.
    /// </summary>
    public static class PersianCalendarHelper
    {
        /// <summary>
        /// Returns a writable copy of the culture that uses dateTimeFormat, made Persian; the
        /// culture passed in, which may be read-only, is left as it was.
        /// </summary>
        public static CultureInfo SetPersianCalendar(CultureInfo culture, DateTimeFormatInfo dateTimeFormat)
        {
            CultureInfo result = (CultureInfo)culture.Clone();
            PersianCultureHelper.FixOptionalCalendars(result, PersianCultureHelper.OptionalCalendars.Persian);
            FixPersianDateTimeFormat(dateTimeFormat, true);
            result.DateTimeFormat = dateTimeFormat;
            SetCultureCalendar(result, dateTimeFormat.Calendar);
            return result;
        }

        /// <summary>
        /// Makes the culture itself Persian: its calendar and its date format.
        /// </summary>
        public static CultureInfo FixPersianCulture(CultureInfo culture, bool fixPatterns)
        {
            PersianCultureHelper.FixOptionalCalendars(culture, PersianCultureHelper.OptionalCalendars.Persian);
            FixPersianDateTimeFormat(culture.DateTimeFormat, fixPatterns);
            SetCultureCalendar(culture, culture.DateTimeFormat.Calendar);
            return culture;
        }

        /// <summary>
        /// Sets the Persian calendar and names on a writable date format; with fixPatterns the
        /// date patterns become year first.
        /// </summary>
        public static void FixPersianDateTimeFormat(DateTimeFormatInfo dateTimeFormat, bool fixPatterns)
        {
            if (!(dateTimeFormat.Calendar is PersianCalendar))
            {
                PersianCultureHelper.FixOptionalCalendars(dateTimeFormat, PersianCultureHelper.OptionalCalendars.Persian);
                dateTimeFormat.Calendar = new PersianCalendar();
            }
            PersianCultureHelper.FixPersianDateTimeFormatMonthNamesOnly(dateTimeFormat);
            dateTimeFormat.DayNames = CustomCulture.CustomPersianCulture.DayNames;
            dateTimeFormat.AbbreviatedDayNames = CustomCulture.CustomPersianCulture.AbbreviatedDayNames;
            dateTimeFormat.ShortestDayNames = CustomCulture.CustomPersianCulture.ShortestDayNames;
            dateTimeFormat.AMDesignator = CustomCulture.CustomPersianCulture.AMDesignator;
            dateTimeFormat.PMDesignator = CustomCulture.CustomPersianCulture.PMDesignator;
            if (fixPatterns)
            {
                dateTimeFormat.ShortDatePattern = "yyyy/MM/dd";
                dateTimeFormat.LongDatePattern = "dddd dd MMMM yyyy";
                dateTimeFormat.YearMonthPattern = "MMMM yyyy";
            }
        }

        private static void SetCultureCalendar(CultureInfo culture, Calendar calendar)
        {
            typeof(CultureInfo).GetField("calendar", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(culture, calendar);
        }
    }
}
