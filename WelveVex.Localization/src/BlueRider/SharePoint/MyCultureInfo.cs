/*
 * Supplies a replacement body for a CultureInfo calendar getter that reads and writes the
 * instance's private fields by name through InvokeHelper. On first access it builds the calendar
 * from the culture table record, copies the read-only flag onto it and caches it in the field; for
 * LCID 1065 it then swaps in a PersianCalendar and adjusts the optional calendars and month names.
 */
using System;
using System.Globalization;

using WelveVex.HookingLibrary;
using BlueRider.Sharepoint;
using WelveVex.BlueRider;
using WelveVex.BlueRider.Attributes;

using WelveVex.HookingLibrary.IL;

namespace WelveVex.BlueRider.SharePoint
{
    public class MyCultureInfo
    {
        public Calendar get_Calendar()
        {
            global::BlueRider.Sharepoint.InvokeHelper helper = new global::BlueRider.Sharepoint.InvokeHelper(this);
            // The private-field access below expects the instance to be a CultureInfo at run time;
            // mythis is that same object seen as a CultureInfo, used for the LCID check.
            CultureInfo mythis = (object)this as CultureInfo;

            // A non-null cached field is returned as is, so the calendar is built, and the LCID
            // 1065 changes applied, only while the field is still null.
            Calendar calendar =   (Calendar)helper.GetField("calendar");
            if (calendar == null)
            {
               Object culture = helper.GetField("m_cultureTableRecord");
               global::BlueRider.Sharepoint.InvokeHelper helperculture = new global::BlueRider.Sharepoint.InvokeHelper(culture);

                ushort calendarId = (ushort)helperculture.GetProperty("ICALENDARTYPE");
                calendar  = (Calendar) helper.InvokeStatic("GetCalendarInstance", (int)calendarId);
                // Full fence: the calendar creation above cannot be reordered past the reads and
                // writes that follow it.
                System.Threading.Thread.MemoryBarrier();
                bool isreadonly = (bool)helper.GetField("m_isReadOnly");
                global::BlueRider.Sharepoint.InvokeHelper calendarHelper = new global::BlueRider.Sharepoint.InvokeHelper(calendar);
                calendarHelper.Invoke("SetReadOnlyState", isreadonly);
                helper.SetField("calendar", calendar);
                if (mythis.LCID == 1065)
                {
                    calendar = new PersianCalendar();
                    new global::BlueRider.Sharepoint.InvokeHelper(calendar).Invoke("SetReadOnlyState", isreadonly);
                    helper.SetField("calendar", calendar);
                    FixPersianLocale.PersianCultureHelper.FixOptionalCalendars(mythis, FixPersianLocale.PersianCultureHelper.OptionalCalendars.Persian);
                    FixPersianLocale.PersianCultureHelper.FixPersianDateTimeFormatMonthNamesOnly(mythis.DateTimeFormat);
                }
            }
            return calendar;
        }
    }
    class BBB
    {

    }
}
