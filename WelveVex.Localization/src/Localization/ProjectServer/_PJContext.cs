/*
 * Supplies culture values for Project Server's PWA context. LanguageCulture may replace the
 * current thread's UI culture with a Persian-calendar version and returns it. LocaleCulture reads
 * a RegionalSettings property through InvokeHelper, builds a culture from its locale ID, and picks
 * Persian or en-US date formats for locale 1065. GetTargetModule pairs the PWA
 * PJContext.get_LocaleCulture method with this class's getter in a TargetAssembly.
 */
using Microsoft.Office.Project.Server;
using BlueRider.Sharepoint;
using WelveVex.HookingLibrary;
using Microsoft.SharePoint;
using System.Globalization;
using System.Threading;

namespace WelveVex.Localization.ProjectServer
{
    internal class _PJContext
    {
        public System.Globalization.CultureInfo LanguageCulture
        {
            get {
                // The adjusted culture is written back to the thread, so later reads on the same
                // thread get the Persian-calendar culture directly.
                if (Thread.CurrentThread.CurrentUICulture.LCID == 1065)
                {
                    Thread.CurrentThread.CurrentUICulture = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(Thread.CurrentThread.CurrentUICulture, new DateTimeFormatInfo());
                }
                return Thread.CurrentThread.CurrentUICulture;
            }
        }
        public System.Globalization.CultureInfo LocaleCulture
        {
            get {
                global::BlueRider.Sharepoint.InvokeHelper invoker = new global::BlueRider.Sharepoint.InvokeHelper(this);
                // The cast requires the property value to be an SPRegionalSettings instance.
                SPRegionalSettings regionalSettings = (SPRegionalSettings)invoker.GetProperty("RegionalSettings");
                CultureInfo culture = new CultureInfo((int)regionalSettings.LocaleId);

                // The Hijri calendar type picks the Persian calendar. A Persian locale with any
                // other calendar type gets the en-US (1033) date formats instead.
                if (culture.LCID == 1065 && regionalSettings.CalendarType == (short)SPCalendarType.Hijri)
                {
                    culture = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(culture, new DateTimeFormatInfo());
                }
                else if (culture.LCID == 1065 && regionalSettings.CalendarType != (short)SPCalendarType.Hijri)
                {
                    // Clone gives this culture its own copy of the en-US format instead of the
                    // instance owned by the 1033 culture object.
                    culture.DateTimeFormat = (DateTimeFormatInfo)new CultureInfo(1033).DateTimeFormat.Clone();
                }
                return culture;
            }
        }
        public static TargetAssembly GetTargetModule()
        {
            var target = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_PWA);
            // Only LocaleCulture is paired here; LanguageCulture has no hook in this target.
            target.AddTargetHook(new ManagedMethodDef("Microsoft.Office.Project.PWA.PJContext", "get_LocaleCulture"),
                                 new ManagedMethodDef(typeof(_PJContext), "get_LocaleCulture"));
            return target;
        }
    }
}
