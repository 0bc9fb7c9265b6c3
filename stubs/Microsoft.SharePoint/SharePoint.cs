// Stand-in for SharePoint 2010 (Microsoft.SharePoint), which this machine lacks: only the members
// that the localization calls, with plain bodies of their own.
using System;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPCalendarType
    {
        None = 0,
        Gregorian = 1,
        Japan = 3,
        Taiwan = 4,
        Korea = 5,
        Hijri = 6,
        Thai = 7,
        ThaiBuddhist = 7,
        Hebrew = 8,
        SakaEra = 16,
    }

    public enum DefaultItemOpen
    {
        PreferClient = 0,
        Browser = 1,
    }

    public class ExternalSecurityWebProperty
    {
    }

    public class SPRegionalSettings
    {
        public uint LocaleId { get; set; }
        public short CalendarType { get; set; }
    }

    public class SPUser
    {
        public SPRegionalSettings RegionalSettings { get; set; }
    }

    public class SPWeb
    {
        /// <summary>
        /// In this stub SPWeb can be created and filled freely. In SharePoint, SPWeb has no public
        /// constructor and its Url is read-only.
        /// </summary>
        public string Url { get; set; }
        public SPUser CurrentUser { get; set; }
        public SPRegionalSettings RegionalSettings { get; set; }
    }

    public class SPContext
    {
        public SPRegionalSettings RegionalSettings { get; private set; }

        public static SPContext GetContext(SPWeb web)
        {
            return new SPContext { RegionalSettings = web.RegionalSettings };
        }
    }

    public class SPSite
    {
        public string Url { get; private set; }
        public SPWebApplication WebApplication { get; private set; }

        /// <summary>
        /// SharePoint's SPSite(string) constructor opens the site collection at that URL. This stub
        /// only stores the URL and the web application it is given.
        /// </summary>
        public SPSite(string url, SPWebApplication webApplication)
        {
            Url = url;
            WebApplication = webApplication;
        }
    }

    public class SPFeature
    {
        public object Parent { get; private set; }

        public SPFeature(object parent)
        {
            Parent = parent;
        }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        /// <summary>
        /// The web that the request's items hold under "SPWeb", or null.
        /// </summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return context == null ? null : context.Items["SPWeb"] as SPWeb;
        }
    }

    public class DateTimeControl : System.Web.UI.Control
    {
        private DateTime? selectedDate;

        public DateTime SelectedDate
        {
            get { return selectedDate ?? DateTime.MinValue; }
            set { selectedDate = value; }
        }

        public bool IsDateEmpty
        {
            get { return selectedDate == null; }
        }

        /// <summary>
        /// The stand-in has no validators, so a control is always valid.
        /// </summary>
        public bool IsValid
        {
            get { return true; }
        }
    }
}

namespace Microsoft.SharePoint.JsonUtilities
{
    public static class JsonUtility
    {
        public static string UnquoteString(string value)
        {
            return value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value;
        }

        /// <summary>
        /// JavaScript milliseconds since 1970-01-01 to DateTime ticks.
        /// </summary>
        public static long JsTicksToDateTicks(long jsTicks)
        {
            return new DateTime(1970, 1, 1).Ticks + jsTicks * TimeSpan.TicksPerMillisecond;
        }
    }
}
