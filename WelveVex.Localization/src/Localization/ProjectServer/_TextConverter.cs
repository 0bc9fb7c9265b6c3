/*
 * Builds and caches the date format for a Project Server TextConverter. DateFormat reads a field
 * named dateTimeFormat through InvokeHelper. When that field is null, it clones the LocaleCulture
 * format. If the current culture uses PersianCalendar but the clone does not, it applies the
 * Persian fix, then stores the result back in the field. GetTargetModule returns a TargetAssembly
 * for the shared Project Server assembly with no hooks added.
 */
using Microsoft.Office.Project.Server;
using WelveVex.HookingLibrary;
using Microsoft.Office.Project.Server.Library;
using System.Globalization;

namespace WelveVex.Localization.ProjectServer
{
    public class _TextConverter
    {
        public System.Globalization.DateTimeFormatInfo DateFormat
        {
            get {
                global::BlueRider.Sharepoint.InvokeHelper invoker;
                Microsoft.Office.Project.Conversion.TextConverter converter;
                bool tracePCalFix = false;
                System.Globalization.DateTimeFormatInfo dateTimeFormat;
              
                invoker = new global::BlueRider.Sharepoint.InvokeHelper(this);

                dateTimeFormat =
                    (System.Globalization.DateTimeFormatInfo)invoker.GetField("dateTimeFormat");

                // At run time this object must be a TextConverter, or converter is null and the
                // LocaleCulture read below throws.
                converter = (object)this as Microsoft.Office.Project.Conversion.TextConverter;

                // Only the first read builds the format. Later reads return the cached field, so
                // whether the Persian fix applies is decided once per instance, using the culture
                // current at that first read.
                if (dateTimeFormat == null)
                {

                    dateTimeFormat = (DateTimeFormatInfo)converter.LocaleCulture.DateTimeFormat.Clone();
                    // Calendar types are compared exactly with GetType, so the fix runs only when
                    // the current culture uses PersianCalendar and the locale's format does not.
                    if (global::System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Calendar.GetType() == typeof(global::System.Globalization.PersianCalendar)
                        && dateTimeFormat.Calendar.GetType() != typeof(global::System.Globalization.PersianCalendar))
                    {
                        if (tracePCalFix)
                        {
                            Utils.TraceDebug("Calendar Conflict. TextConverter.DateTimeFormat.Calendar!=CurrentCulture. TextConverter Calendar will be set to PersianCalendar");

                        }
                        global::BlueRider.Sharepoint.PersianCalendarHelper.FixPersianDateTimeFormat(dateTimeFormat, true);
                    }
                    // Writing the field back makes later reads skip this block.
                    invoker.SetField("dateTimeFormat", dateTimeFormat);
                }

                return dateTimeFormat;

            }
        }

        
        public static TargetAssembly GetTargetModule()
        {
            var target = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_Shared);
            return target;

        }

    }


}
