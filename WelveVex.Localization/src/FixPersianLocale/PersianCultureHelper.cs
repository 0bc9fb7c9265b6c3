using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FixPersianLocale
{
    /// <summary>
    /// Makes cultures accept the Persian calendar, which the framework's fa-IR data does not list,
    /// and gives date formats the Persian month names.
    /// </summary>
    public static class PersianCultureHelper
    {
        public enum OptionalCalendars
        {
            Persian = 22,
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Adds the calendar to the calendars of the culture's data and of its date format.
        /// </summary>
        public static void FixOptionalCalendars(CultureInfo culture, OptionalCalendars calendar)
        {
            object cultureData = typeof(CultureInfo).GetField("m_cultureData", Members).GetValue(culture);
            int[] ids = (int[])cultureData.GetType().GetProperty("CalendarIds", Members).GetValue(cultureData, null);
            if (!ids.Contains((int)calendar))
                cultureData.GetType().GetField("waCalendars", Members).SetValue(cultureData, ids.Concat(new[] { (int)calendar }).ToArray());
            FixOptionalCalendars(culture.DateTimeFormat, calendar);
        }

        /// <summary>
        /// Adds the calendar to the optional calendars that the date format's Calendar setter
        /// accepts.
        /// </summary>
        public static void FixOptionalCalendars(DateTimeFormatInfo dateTimeFormat, OptionalCalendars calendar)
        {
            Array ids = (Array)typeof(DateTimeFormatInfo).GetProperty("OptionalCalendars", Members).GetValue(dateTimeFormat, null);
            if (ids.Cast<object>().Any(id => Convert.ToInt32(id) == (int)calendar))
                return;
            Type idType = ids.GetType().GetElementType();
            Array fixedIds = Array.CreateInstance(idType, ids.Length + 1);
            Array.Copy(ids, fixedIds, ids.Length);
            fixedIds.SetValue(idType.IsEnum ? Enum.ToObject(idType, (int)calendar) : (int)calendar, ids.Length);
            typeof(DateTimeFormatInfo).GetField("optionalCalendars", Members).SetValue(dateTimeFormat, fixedIds);
        }

        public static void FixPersianDateTimeFormatMonthNamesOnly(DateTimeFormatInfo dateTimeFormat)
        {
            dateTimeFormat.MonthNames = CustomCulture.CustomPersianCulture.MonthNames;
            dateTimeFormat.MonthGenitiveNames = CustomCulture.CustomPersianCulture.MonthNames;
            dateTimeFormat.AbbreviatedMonthNames = CustomCulture.CustomPersianCulture.AbbreviatedMonthNames;
            dateTimeFormat.AbbreviatedMonthGenitiveNames = CustomCulture.CustomPersianCulture.AbbreviatedMonthNames;
        }
    }
}
