/*
 * Replaces SharePoint formatter members so that values are formatted with the fa-IR culture. The
 * culture setter repeats the framework's steps through reflection: it checks the culture, sets the
 * native thread locale, starts cross-domain tracking and only then stores the value in the private
 * m_CurrentCulture field. GetCulture reports fa-IR whatever language is requested.
 */
using System;
using System.Web;
using System.Globalization;
using BlueRider.Sharepoint;
using WelveVex.HookingLibrary;
using WelveVex.BlueRider.Attributes;
namespace WelveVex.BlueRider.SharePoint
{
    [Rider]
    public class MyFormatter
    {
        public void set_CurrentCulture(CultureInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (value.LCID == 1065)
            {
                DateTimeFormatInfo dateTimeFormat = value.DateTimeFormat;
            }
            InvokeHelper helper = new InvokeHelper(this);
            InvokeHelper cultureHelper = new InvokeHelper(value);
            cultureHelper.InvokeStatic("CheckNeutral", value);
            cultureHelper.InvokeStatic("nativeSetThreadLocale", value.LCID);
            cultureHelper.Invoke("StartCrossDomainTracking");
            // The field is written last, so if a check or the locale call throws, the previous
            // culture stays in place.
            helper.SetField(
                "m_CurrentCulture", value);
        }

        public bool GetCulture(
            string language,
         ref CultureInfo formattingCulture,
         ref bool isThreadCulture,
         ref int languageState)
        {
            formattingCulture = new CultureInfo("fa-IR");
            isThreadCulture = false;
            languageState = 0;
            return true;
        }

        public string FormatValue(object value, string formatString, TypeCode typeCode, bool addDateTimeOffsetSuffix)
        {
            return "";
        }
        /// <summary>
        /// Forwards by name to a FormatValue method on the hooked instance, passing false as the
        /// fourth argument.
        /// </summary>
        public string FormatValue(object value, string formatString, System.TypeCode typeCode)
        {
            InvokeHelper helper = new InvokeHelper(this);
            return (string)helper.Invoke("FormatValue",value,formatString,typeCode,false);
        }


    }
}
