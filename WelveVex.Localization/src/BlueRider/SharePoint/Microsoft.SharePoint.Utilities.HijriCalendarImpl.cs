/*
 * Stands in for SharePoint's Hijri calendar routines, each method tagged with the full name of the
 * one it replaces, and computes Persian (Solar Hijri) dates instead. Conversions take two steps:
 * IntlDate maps between a Julian day number and a Gregorian year, month and day, and .NET's
 * PersianCalendar maps between that Gregorian date and Persian fields.
 */
using System;
using WelveVex.BlueRider.Attributes;
using WelveVex.HookingLibrary;
using Microsoft.SharePoint.Utilities;
using System.Globalization;
namespace WelveVex.BlueRider.SharePoint
{
    [Rider]
    public class MyHijriCalendarImp
    {
        
        [Rider("Microsoft.SharePoint.Utilities.HijriCalendarImpl.MonthsInYear")]
        public static int MonthsInYear()
        {
           
            return 12;
        }


        [Rider("Microsoft.SharePoint.Utilities.HijriCalendarImpl.JulianDayToDate")]
        public static void  JulianDayToDate(int jDay, ref SimpleDate di, int iAdvance, int jDayCurrent)
        {
            // The IntlDate fields feed DateTime, which reads them as a Gregorian date;
            // PersianCalendar then reports that same day in Persian terms.
            Microsoft.SharePoint.Utilities.IntlDate x = new Microsoft.SharePoint.Utilities.IntlDate(jDay);
            PersianCalendar p = new PersianCalendar();
            DateTime date = new DateTime(x.Year, x.Month, x.Day);
            di.Month= p.GetMonth(date);
            di.Year =p.GetYear (date);
            di.Day = p.GetDayOfMonth(date);

        }
        
        [Rider("Microsoft.SharePoint.Utilities.HijriCalendarImpl.DateToJulianDay")]
        public static int DateToJulianDay( int year, int month, int day, int iAdvance, int jDayCurrent)
        {
            PersianCalendar p = new PersianCalendar();
            // ToDateTime turns the Persian date into a Gregorian DateTime and throws if that day
            // does not exist, such as month 12 day 30 in a common year.
            DateTime d = p.ToDateTime(year, month, day, 0, 0, 0, 0);
            Microsoft.SharePoint.Utilities.IntlDate x = new Microsoft.SharePoint.Utilities.IntlDate(d.Year, d.Month, d.Day);
            return x.JDay;
        }

        [Rider("Microsoft.SharePoint.Utilities.HijriCalendarImpl.DaysInMonth")]
        public static int DaysInMonth( int year, int month, int iAdvance, int jDayCurrent)
        {
            // Persian months 1 to 6 have 31 days and 7 to 11 have 30, while month 12 has 30 only
            // in a leap year and 29 otherwise.
            if (month < 7)
            {
                return 31;
            }
            else if (month == 12)
            {
                PersianCalendar p = new PersianCalendar();
                if (p.IsLeapYear(year))
                    return 30;
                return 29;
            }
            return 30;
        }
        
    }
}
