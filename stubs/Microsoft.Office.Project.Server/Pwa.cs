// Stand-in for Project Server 2010 (Microsoft.Office.Project.Server), which this machine lacks:
// the Project Web App context and utilities, with plain bodies of their own.
using System;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.SharePoint;

namespace Microsoft.Office.Project.Server
{
    public class PSContextInfo
    {
        public CultureInfo LanguageCulture { get; set; }
    }
}

namespace Microsoft.Office.Project.Server.Library
{
    public class PSSupportedLanguages
    {
    }
}

namespace Microsoft.Office.Project.Server.BusinessLayer
{
    public class ValidationOptions
    {
    }
}

namespace Microsoft.Office.Project.PWA
{
    public static class AccessKeyConstants
    {
    }

    /// <summary>
    /// The project server interface: the web services of Project Server.
    /// </summary>
    public class PSI
    {
        public PSI()
        {
            TimeSheetWebService = new TimeSheetWebService();
        }

        public TimeSheetWebService TimeSheetWebService { get; private set; }
    }

    public class TimeSheetWebService
    {
        /// <summary>
        /// Queues the deletion of the timesheets between two dates; the stand-in has no queue
        /// service to send it to.
        /// </summary>
        public void QueueCleanUpTimesheets(DateTime start, DateTime finish)
        {
            throw new NotSupportedException("The stand-in has no Project Server queue.");
        }
    }

    /// <summary>
    /// The context of a Project Web App request, with the regional settings of its web.
    /// </summary>
    public class PJContext
    {
        public PJContext(SPRegionalSettings regionalSettings)
        {
            RegionalSettings = regionalSettings;
            ContextInfo = new Server.PSContextInfo();
            PSI = new PSI();
        }

        public static PJContext Current { get; set; }

        public static bool HasCachedContext
        {
            get { return Current != null; }
        }

        private SPRegionalSettings RegionalSettings { get; set; }
        public Server.PSContextInfo ContextInfo { get; private set; }
        public PSI PSI { get; private set; }

        public CultureInfo LocaleCulture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new CultureInfo((int)RegionalSettings.LocaleId); }
        }

        public CultureInfo LanguageCulture
        {
            get { return ContextInfo.LanguageCulture ?? Thread.CurrentThread.CurrentUICulture; }
        }
    }

    public static class PJUtility
    {
        /// <summary>
        /// Project Web App works in the Gregorian calendar only, and refuses a locale on another.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PerformGregorianCalendarCheck(PJContext context)
        {
            if (!(context.LocaleCulture.DateTimeFormat.Calendar is GregorianCalendar))
                throw new NotSupportedException("Project Web App supports the Gregorian calendar only.");
        }
    }
}

namespace Microsoft.Office.Project.PWA.ApplicationPages
{
    public class AddEditDependencyPage
    {
    }
}

namespace Microsoft.Office.Project.PWA.CommonControls
{
    /// <summary>
    /// A grid of the page, filled from a data table.
    /// </summary>
    public class XmlGrid
    {
        public XmlGrid(DataTable table)
        {
            Table = table;
        }

        public DataTable Table { get; private set; }

        public DataRowCollection Rows
        {
            get { return Table.Rows; }
        }
    }
}

namespace Microsoft.Office.Project.PWA.Admin
{
    /// <summary>
    /// Keeps the namespace that the localization imports.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Office.Project.PWA.GridStructs
{
    /// <summary>
    /// Keeps the namespace that the localization imports.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Office.Project.Server.PWA.WebParts
{
    /// <summary>
    /// Keeps the namespace that the localization imports.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Office.Project.Server.PWA.ApplicationPages
{
    /// <summary>
    /// Keeps the namespace that the localization imports.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Office.Project.WebParts.ExchangeIntegration
{
    /// <summary>
    /// Keeps the namespace that the localization imports.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
