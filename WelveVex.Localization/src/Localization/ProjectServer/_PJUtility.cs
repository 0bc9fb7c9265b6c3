using System;
using Microsoft.Office.Project.PWA;
using Microsoft.Office.Project.Server.BusinessLayer;
using Microsoft.Office.Project.Server.Library;
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.ProjectServer
{
    /// <summary>
    /// Replacement bodies for portal utility methods; GetTargetModule lists which of them are
    /// actually hooked.
    /// </summary>
    internal class _PJUtility
    {
        #region PJUtility hooks

        /// <summary>
        /// Left empty so the portal's check that the calendar is Gregorian never runs, letting
        /// Persian-calendar cultures through.
        /// </summary>
        public static void PerformGregorianCalendarCheck(PJContext context)
        {

        }

        /// <summary>
        /// Gets the valid date time from string.
        /// </summary>
        /// <param name="dtText">The dt text.</param>
        /// <param name="bReturnTodayOnInvalidDate">if set to <c>true</c> [b return today on invalid date].</param>
        public static DateTime? GetDateTime(string dtText, bool bReturnTodayOnInvalidDate)
        {
            DateTime resultDate;

            DateTime? output = null;

            // With the flag set, today is the fallback when parsing fails; otherwise the fallback
            // is null.
            if (bReturnTodayOnInvalidDate)
            {
                output = DateTime.Today;
            }

            // Parses with the current thread culture, so under a Persian culture the text is read
            // in the Persian calendar.
            if (DateTime.TryParse(dtText, out resultDate))
            {
                output = new DateTime?(resultDate);

            }

            return output;
        }


        /// <summary>Gets the target module.</summary>
        public static TargetAssembly GetTargetModule()
        {
            // Only PerformGregorianCalendarCheck is registered, in the PWA assembly.
            TargetAssembly result = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_PWA);

            result.AddTargetHook(
                                        new ManagedMethodDef("Microsoft.Office.Project.PWA.PJUtility", "PerformGregorianCalendarCheck"),
                                        new ManagedMethodDef(typeof(_PJUtility), "PerformGregorianCalendarCheck"));

            return result;
        }

        #endregion
    }

    /// <summary>A utility class to compute Project Server assmeblies full names from its strongly type names.</summary>
    internal static class ProjectServerAssemblyNames
    {
        /// <summary>Gets the strong name of the Project_Server assembly.</summary>
        /// <value>The strong name of the project_ server.</value>
        public static string Project_Server
        {
            get { return typeof(Microsoft.Office.Project.Server.BusinessLayer.ValidationOptions).Assembly.FullName; }
        }

        /// <summary>Gets the strong name of the Project_Server_PWA_ApplicationPages assembly.</summary>
        /// <value>The strong name of the project_ server_ PWA_ application pages.</value>
        public static string Project_Server_PWA_ApplicationPages
        {
            get { return typeof(Microsoft.Office.Project.PWA.ApplicationPages.AddEditDependencyPage).Assembly.FullName; }
        }

        /// <summary>Gets the strong name of the Project_Server_Library assembly.</summary>
        /// <value>The strong name of the project_ server_ library.</value>
        public static string Project_Server_Library
        {
            get { return typeof(Microsoft.Office.Project.Server.Library.PSSupportedLanguages).Assembly.FullName; }
        }

        /// <summary>Gets the strong name of the Project_Server_PWA assembly.</summary>
        /// <value>The strong name of the project_ server_ PWA.</value>
        public static string Project_Server_PWA
        {
            get { return typeof(Microsoft.Office.Project.PWA.AccessKeyConstants).Assembly.FullName; }
        }

        /// <summary>Gets the strong namespecifier of the Project_Server_Shared assembly.</summary>
        /// <value>The strong name of the project_ server_ shared.</value>
        public static string Project_Server_Shared
        {
            get { return typeof(Microsoft.Office.Project.Conversion.AccrualConverter).Assembly.FullName; }
        }

        /// <summary>Gets the strong namespecifier of the Project_Server_Administration assembly.</summary>
        /// <value>The strong name of the project_ server_ administration.</value>
        public static string Project_Server_Administration
        {
            get { return "Microsoft.Office.Project.Server.Administration, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c"; }
        }
    }
}
