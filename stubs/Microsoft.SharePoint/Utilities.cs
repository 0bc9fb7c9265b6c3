// Part of the SharePoint stand-in: dates in SharePoint's calendars, counted in Julian days.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Microsoft.SharePoint.Utilities
{
    public enum SPDateFormat
    {
        DateOnly = 0,
        DateTime = 1,
        TimeOnly = 2,
        DayMonth = 3,
    }

    /// <summary>
    /// This class is empty in this stub, unlike SharePoint's SPUtility, which offers many static
    /// helper methods.
    /// </summary>
    public static class SPUtility
    {
    }

    public struct SimpleDate
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }

        public SimpleDate(int year, int month, int day)
            : this()
        {
            Year = year;
            Month = month;
            Day = day;
        }
    }

    /// <summary>
    /// A Gregorian date and its Julian day number.
    /// </summary>
    public class IntlDate
    {
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }
        public int JDay { get; private set; }

        public IntlDate(int jDay)
        {
            JDay = jDay;
            int a = jDay + 32044;
            int b = (4 * a + 3) / 146097;
            int c = a - 146097 * b / 4;
            int d = (4 * c + 3) / 1461;
            int e = c - 1461 * d / 4;
            int m = (5 * e + 2) / 153;
            Day = e - (153 * m + 2) / 5 + 1;
            Month = m + 3 - 12 * (m / 10);
            Year = 100 * b + d - 4800 + m / 10;
        }

        public IntlDate(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
            int a = (14 - month) / 12;
            int y = year + 4800 - a;
            int m = month + 12 * a - 3;
            JDay = day + (153 * m + 2) / 5 + 365 * y + y / 4 - y / 100 + y / 400 - 32045;
        }
    }

    /// <summary>
    /// SharePoint's Hijri calendar arithmetic, here through the framework's HijriCalendar.
    /// </summary>
    public static class HijriCalendarImpl
    {
        private static HijriCalendar Calendar(int iAdvance)
        {
            return new HijriCalendar { HijriAdjustment = iAdvance };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int MonthsInYear()
        {
            return 12;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void JulianDayToDate(int jDay, ref SimpleDate di, int iAdvance, int jDayCurrent)
        {
            IntlDate gregorian = new IntlDate(jDay);
            DateTime date = new DateTime(gregorian.Year, gregorian.Month, gregorian.Day);
            HijriCalendar hijri = Calendar(iAdvance);
            di = new SimpleDate(hijri.GetYear(date), hijri.GetMonth(date), hijri.GetDayOfMonth(date));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int DateToJulianDay(int year, int month, int day, int iAdvance, int jDayCurrent)
        {
            DateTime date = Calendar(iAdvance).ToDateTime(year, month, day, 0, 0, 0, 0);
            return new IntlDate(date.Year, date.Month, date.Day).JDay;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int DaysInMonth(int year, int month, int iAdvance, int jDayCurrent)
        {
            return Calendar(iAdvance).GetDaysInMonth(year, month);
        }
    }

    /// <summary>
    /// Converts between Julian days and dates of a calendar type. The stand-in knows the Hijri
    /// calendar, through HijriCalendarImpl, and reads every other type as Gregorian.
    /// </summary>
    public static class SPIntlCal
    {
        public static int LocalToJulianDay(SPCalendarType calendarType, ref SimpleDate date)
        {
            if (calendarType == SPCalendarType.Hijri)
                return HijriCalendarImpl.DateToJulianDay(date.Year, date.Month, date.Day, 0, 0);
            return new IntlDate(date.Year, date.Month, date.Day).JDay;
        }

        public static void JulianDayToLocal(SPCalendarType calendarType, int jDay, ref SimpleDate date, int hijriAdjustment, int jDayCurrent)
        {
            if (calendarType == SPCalendarType.Hijri)
            {
                HijriCalendarImpl.JulianDayToDate(jDay, ref date, hijriAdjustment, jDayCurrent);
                return;
            }
            IntlDate gregorian = new IntlDate(jDay);
            date = new SimpleDate(gregorian.Year, gregorian.Month, gregorian.Day);
        }

        public static bool IsLocalDateValid(SPCalendarType calendarType, ref SimpleDate date, int hijriAdjustment)
        {
            if (date.Year < 1 || date.Month < 1 || date.Day < 1)
                return false;
            if (calendarType == SPCalendarType.Hijri)
                return date.Month <= HijriCalendarImpl.MonthsInYear() && date.Day <= HijriCalendarImpl.DaysInMonth(date.Year, date.Month, hijriAdjustment, 0);
            return date.Year <= 9999 && date.Month <= 12 && date.Day <= DateTime.DaysInMonth(date.Year, date.Month);
        }
    }
}
