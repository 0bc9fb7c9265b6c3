// Part of the SharePoint stand-in: the data view runtime's date formatting and the date filter web
// part.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public class BaseDdwRuntime
    {
        private static Hashtable cultureInfoTable = new Hashtable();

        /// <summary>
        /// Reads the date of a list field, which SharePoint writes invariantly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetDateTime(string theDate)
        {
            return DateTime.Parse(theDate, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a date for a data view: flag 1 is the short date, 3 the long date, 4 the short
        /// time, and any other flag the general date and time, in the culture of lcid.
        /// </summary>
        public string FormatDate(string stringDate, long lcid, long formatFlag)
        {
            if (string.IsNullOrEmpty(stringDate))
                return string.Empty;
            DateTime date = GetDateTime(stringDate);
            CultureInfo culture = (CultureInfo)cultureInfoTable[lcid];
            if (culture == null)
            {
                culture = new CultureInfo((int)lcid);
                cultureInfoTable[lcid] = culture;
            }
            return date.ToString(formatFlag == 1 ? "d" : formatFlag == 3 ? "D" : formatFlag == 4 ? "t" : "g", culture);
        }
    }
}

namespace Microsoft.SharePoint.Portal.WebControls
{
    public class DateFilterWebPart : WebPart
    {
        private DateTimeControl datePicker;

        protected override void CreateChildControls()
        {
            datePicker = new DateTimeControl();
            Controls.Add(datePicker);
        }

        /// <summary>
        /// The picked date as an ISO date, or null when the picker is empty or invalid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string[] GetUserSelectedValues()
        {
            EnsureChildControls();
            if (datePicker.IsDateEmpty || !datePicker.IsValid)
                return null;
            return new[] { datePicker.SelectedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
        }
    }
}
