/*
 * Sets the per-request culture state of Project Web App pages by standing in for a method of the
 * PWA authentication module. GetTargetModule builds the TargetAssembly that maps the PWA module's
 * Application_PreRequestExecuteAppHandler onto this class's method of the same name. Before a page
 * or user control handler runs, that method copies the best UI culture reported by
 * PJLanguageManager into the cached PJContext. It may then replace the thread culture with a clone
 * on the Gregorian or Persian calendar, chosen from the current user's SharePoint regional
 * settings or, failing those, the web's.
 */
using System;
using WelveVex.HookingLibrary;
using BlueRider.Sharepoint;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web;

namespace WelveVex.Localization.ProjectServer
{
    public class _PwaAuthenticationModule
    {
        /// <summary>
        /// Performs only the language-culture step of Application_PreRequestExecuteAppHandler, with
        /// no calendar adjustment or tracing. GetTargetModule does not register it.
        /// </summary>
        private void Application_PreRequestExecuteAppHandler_New(object oSender, EventArgs ea)
        {
            // The sender must be the raising HttpApplication, because the next line dereferences
            // the cast result without a null check.
            HttpApplication appInstance = oSender as HttpApplication;
            // Handlers that are not TemplateControl instances, and requests without a cached
            // PJContext, leave the context untouched.
            if (appInstance.Context.Handler is System.Web.UI.TemplateControl && Microsoft.Office.Project.PWA.PJContext.HasCachedContext)
            {
                // The type is resolved by name at run time. Type.GetType returns null when it
                // cannot be found, and in that case the thread's current culture stays the value
                // used below.
                System.Type PJLanguageManager = System.Type.GetType("Microsoft.Office.Project.PWA.PJLanguageManager," + ProjectServerAssemblyNames.Project_Server_PWA);
                System.Globalization.CultureInfo bestLang = System.Threading.Thread.CurrentThread.CurrentCulture;
                if (PJLanguageManager != null)
                {
                    InvokeHelper helper = new InvokeHelper(null, PJLanguageManager);
                    try
                    {
                        // A failing call or a result that is not a CultureInfo ends in the empty
                        // catch, so bestLang keeps the thread culture as its fallback.
                        bestLang = (System.Globalization.CultureInfo)helper.InvokeStatic("GetBestUICulture");
                    }
                    catch { }
                }

                Microsoft.Office.Project.PWA.PJContext.Current.ContextInfo.LanguageCulture = bestLang;
            }

        }

        /// <summary>
        /// Target of the hook registered in GetTargetModule. The steps run in order: language
        /// culture, Gregorian swap, Persian swap, then optional tracing.
        /// </summary>
        private void Application_PreRequestExecuteAppHandler(object oSender, EventArgs ea)
        {
            HttpApplication appInstance = oSender as HttpApplication;
            // The trace blocks at the start and end run only if this local is set to true.
            bool trace = false;
            if(trace)
                Utils.TraceDebug("Application_PreRequestExecuteAppHandler starts. CurrentCulture:{0}, CurrentUICulture:{1}",
                    System.Globalization.CultureInfo.CurrentCulture.LCID,
                    System.Globalization.CultureInfo.CurrentUICulture.LCID);
            
            // Unlike the language step, the calendar steps below run for every template-control
            // request, whether or not a PJContext is cached.
            if (appInstance.Context.Handler is System.Web.UI.TemplateControl)
            {
                if (Microsoft.Office.Project.PWA.PJContext.HasCachedContext)
                {
                    System.Type PJLanguageManager = System.Type.GetType("Microsoft.Office.Project.PWA.PJLanguageManager," + ProjectServerAssemblyNames.Project_Server_PWA);
                    System.Globalization.CultureInfo bestLang = System.Threading.Thread.CurrentThread.CurrentCulture;
                    if (PJLanguageManager != null)
                    {
                        InvokeHelper helper = new InvokeHelper(null, PJLanguageManager);
                        try
                        {
                            bestLang = (System.Globalization.CultureInfo)helper.InvokeStatic("GetBestUICulture");
                        }
                        catch { }
                    }

                    Microsoft.Office.Project.PWA.PJContext.Current.ContextInfo.LanguageCulture = bestLang;
                }

                // When the Gregorian calendar type is selected but the culture's calendar is not
                // Gregorian, the culture is swapped for a cloned copy on the Gregorian calendar.
                if (!(System.Threading.Thread.CurrentThread.CurrentCulture.Calendar is System.Globalization.GregorianCalendar))
                {
                    // With no context web there are no regional settings to consult, so the
                    // culture is left as it is.
                    SPWeb web = SPControl.GetContextWeb(System.Web.HttpContext.Current);
                    if (web != null)
                    {
                        SPUser user = web.CurrentUser;
                        // The user's own regional settings take precedence. An anonymous request,
                        // where CurrentUser is null, or a user without personal settings falls
                        // back to the web's settings.
                        SPRegionalSettings settings = (((user != null) && (user.RegionalSettings != null)) ? user.RegionalSettings : web.RegionalSettings);
                        if (settings.CalendarType == (short)SPCalendarType.Gregorian)
                        {
                            // Only the calendar of the clone changes, so the culture's other
                            // formats stay the same. Example: a culture with LCID 1065 on a
                            // non-Gregorian calendar and settings set to Gregorian is swapped
                            // here, and the Hijri test further down then finds no match and leaves
                            // it alone.
                            System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                            culture.DateTimeFormat.Calendar = new System.Globalization.GregorianCalendar();
                            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                        }
                    }
                }
                // Persian calendar only for LCID 1065 and the Hijri calendar type. The culture is
                // cloned because the current one may be read-only, and a read-only culture cannot
                // take a new calendar.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.LCID == 1065)
                {
                    SPWeb web = SPControl.GetContextWeb(System.Web.HttpContext.Current);
                    if (web != null)
                    {
                        SPUser user = web.CurrentUser;
                        SPRegionalSettings settings = (((user != null) && (user.RegionalSettings != null)) ? user.RegionalSettings : web.RegionalSettings);
                        // The Hijri setting yields a PersianCalendar here, not a HijriCalendar.
                        // This block runs after the Gregorian one, and one settings value cannot
                        // be both types, so at most one of the two swaps applies.
                        if (settings.CalendarType == (short)SPCalendarType.Hijri)
                        {
                            System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                            culture.DateTimeFormat.Calendar = new System.Globalization.PersianCalendar();
                            string s1 = culture.DateTimeFormat.ShortDatePattern;
                            string s2 = culture.DateTimeFormat.LongDatePattern;
                            // Every later culture-dependent formatting on this thread during the
                            // request uses the Persian calendar.
                            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                        }
                    }
                }
            }
            if (trace)
            {
                Utils.TraceDebug("Application_PreRequestExecuteAppHandler exits. CurrentCulture:{0}, CurrentUICulture{1} Current Culture Caldndar:{2}",
                    System.Globalization.CultureInfo.CurrentCulture.LCID,
                    System.Globalization.CultureInfo.CurrentUICulture.LCID,
                    System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Calendar.GetType().Name);

                // Writes the cultures held by PJContext so they can be compared with the thread
                // cultures logged just above.
                if (Microsoft.Office.Project.PWA.PJContext.Current != null)
                {
                    var localeCulture = Microsoft.Office.Project.PWA.PJContext.Current.LocaleCulture;
                    if (localeCulture == null)
                        Utils.TraceDebug("PJContext.Current.LocaleCulture is NULL");
                    else
                        Utils.TraceDebug("PJContext.Current.LocaleCulture:{0}, Calendar:{1}",
                        localeCulture.LCID, localeCulture.DateTimeFormat.Calendar.GetType().Name);

                    var languageCulture = Microsoft.Office.Project.PWA.PJContext.Current.LanguageCulture;
                    if (languageCulture == null)
                        Utils.TraceDebug("PJContext.Current.LanguageCulture is NULL");
                    else
                        Utils.TraceDebug("PJContext.Current.LanguageCulture:{0}, Calendar:{1}",
                        languageCulture.LCID, languageCulture.DateTimeFormat.Calendar.GetType().Name);
                }
            }
        }





        /// <summary>
        /// Registers only Application_PreRequestExecuteAppHandler as the replacement. The target
        /// type is given by name because it lives in the PWA assembly and is not referenced here.
        /// </summary>
        public static TargetAssembly GetTargetModule()
        {
            TargetAssembly target = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_PWA);
            target.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.Project.PWA.PwaAuthenticationModule", "Application_PreRequestExecuteAppHandler"),
                new ManagedMethodDef(typeof(_PwaAuthenticationModule), "Application_PreRequestExecuteAppHandler"));

            return target;
        }
    }
}
