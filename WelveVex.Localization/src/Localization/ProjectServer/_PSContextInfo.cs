/*
 * Replacement culture accessors for a Project Server context object that give Persian cultures a
 * Persian calendar. The instance accessors read and write private fields by name through
 * InvokeHelper on the current object. Wherever a culture has LCID 1065, or the name "fa-IR" or
 * "fa", it is passed through PersianCalendarHelper.SetPersianCalendar with a new
 * DateTimeFormatInfo. GetTargetModule builds a TargetAssembly from the full name of the assembly
 * holding DiagnosticsService.
 */
using BlueRider.Sharepoint;
using Microsoft.Office.Project.Server.Administration;
using Microsoft.Office.Project.Server.BusinessLayer;
using Microsoft.Office.Project.Server.Library;
using System;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.ProjectServer
{
    public class _PSContextInfo
    {

        #region _PSContextInfo hooks

        /// <summary>
        /// Null input returns null, and so does any name that makes CultureInfo.GetCultureInfo
        /// throw an argument exception. The name check lowercases first, so "FA-IR" and "Fa" also
        /// get the Persian calendar.
        /// </summary>
        public static CultureInfo GetCultureInfo(string cultureName)
        {
            if (cultureName == null)
            {
                return null;
            }
            try
            {
                if (cultureName.ToLower() == "fa-ir" || cultureName.ToLower() == "fa")
                {
                    return PersianCalendarHelper.SetPersianCalendar(CultureInfo.GetCultureInfo(cultureName), new DateTimeFormatInfo());
                }
                return CultureInfo.GetCultureInfo(cultureName);
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentException)
            {
            }

            return null;
        }

        public void set_LocaleCulture(CultureInfo value)
        {
            var h = new InvokeHelper(this);
            // A null value is stored unchanged, and only LCID 1065 is converted before the field
            // is written.
            if (value != null && value.LCID == 1065)
            {
                value = PersianCalendarHelper.SetPersianCalendar(value, new DateTimeFormatInfo());
            }
            h.SetField("_localeCulture", value);
        }

        public CultureInfo get_LocaleCulture()
        {
            var h = new InvokeHelper(this);
            CultureInfo _localeCulture = (CultureInfo)h.GetField("_localeCulture");
            // When no locale culture has been set, the value comes from the LanguageCulture
            // property, so the same conversion check still applies to that fallback.
            if (_localeCulture == null)
            {
                _localeCulture = (CultureInfo)h.GetProperty("LanguageCulture");
            }
            if (_localeCulture != null && _localeCulture.LCID == 1065)
            {
                _localeCulture = PersianCalendarHelper.SetPersianCalendar(_localeCulture, new DateTimeFormatInfo());
            }
            return _localeCulture;

        }

        public void set_LanguageCulture(CultureInfo value)
        {
            var h = new InvokeHelper(this);
            if (value != null && value.LCID == 1065)
            {
                value = PersianCalendarHelper.SetPersianCalendar(value, new DateTimeFormatInfo());
            }
            h.SetField("_languageCulture", value);
        }

        public CultureInfo get_LanguageCulture()
        {

            var h = new InvokeHelper(this);
            int lcid;
            // A culture already stored in the field wins over _lcid.
            if (h.GetField("_languageCulture") != null)
            {
                CultureInfo _languageCulture = (CultureInfo)h.GetField("_languageCulture");
                if (_languageCulture != null && _languageCulture.LCID == 1065)
                {
                    _languageCulture = PersianCalendarHelper.SetPersianCalendar(_languageCulture, new DateTimeFormatInfo());
                    // The converted culture is written back, so the stored field holds the
                    // Persian-calendar version afterwards.
                    h.SetField("_languageCulture", _languageCulture);
                }
                return _languageCulture;
            }
            // Without a stored culture, one is built from the numeric _lcid field; an LCID that
            // GetCultureInfo rejects is caught and the method returns null.
            if (int.TryParse(h.GetField("_lcid").ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out lcid))
            {
                try
                {
                    CultureInfo cultureInfo = CultureInfo.GetCultureInfo(lcid);
                    if (lcid == 1065)
                    {
                        cultureInfo = PersianCalendarHelper.SetPersianCalendar(cultureInfo, new DateTimeFormatInfo());
                    }
                    return cultureInfo;
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
            return null;


        }


        /// <summary>Gets the target module.</summary>
        public static TargetAssembly GetTargetModule()
        {
            // Uses the full name of the assembly that defines DiagnosticsService.
            var assembly = typeof (Microsoft.Office.Project.Server.Administration.DiagnosticsService).Assembly.FullName;


            return new TargetAssembly(assembly);
        }

        #endregion
    }
}
