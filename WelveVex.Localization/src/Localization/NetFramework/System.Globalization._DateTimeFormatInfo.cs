/*
 * Supplies replacement bodies for members of System.Globalization.DateTimeFormatInfo and registers
 * them with the hooking library. GetTargetModule reads the DateFormatInfoOverride setting and
 * pairs either the framework's InitializeOverridableProperties or its three pattern getters with
 * the same-named methods here. When a hooked body runs, its this is the real DateTimeFormatInfo
 * instance. The initialization bodies fill empty or -1 private fields by reflection from the
 * culture's internal table record, with Persian-calendar defaults for the date patterns. The
 * getter bodies instead patch an empty pattern field with a fixed pattern when it is read, so the
 * result lives in the target instance's private fields.
 */
using System;
using WelveVex.BlueRider.Attributes;
using WelveVex.HookingLibrary;
using System.Reflection;
using System.Globalization;
using System.Security.Policy;
using BlueRider.Sharepoint;
using Microsoft.SharePoint.Utilities;
using FixPersianLocale;
namespace WelveVex.Localization.NetFramework
{
    /// <summary>
    /// Replacement bodies for DateTimeFormatInfo members; GetTargetModule decides from
    /// configuration which of them are hooked.
    /// </summary>
    public class _DateTimeFormatInfo
    {
        private static object ThreadLock = new object ();
        /// <summary>
        /// Writes the current AppDomain's friendly name to the trace, so the log shows which domain
        /// ran the hook.
        /// </summary>
        private static void PrintAppDomain() {
            // Only InitializeOverridableProperties1 calls this, and it does so before it touches
            // any field of the target instance.
            Utils.TraceInformation(":::::::::AppDomainFriendlyName: {0}",  AppDomain.CurrentDomain.FriendlyName );
        }

        /// <summary>
        /// Looks up an instance field by name, public or not; it returns null when the field does
        /// not exist.
        /// </summary>
        private static FieldInfo __GetField(Type t, string FName) {
            // Uses the same flag set as the inline lookups in the initialization bodies; NonPublic
            // together with Instance is what lets private framework fields such as
            // m_cultureTableRecord be found.
            return t.GetField(FName, BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Runs as DateTimeFormatInfo.InitializeOverridableProperties; each field is filled only
        /// when it is still empty or -1, so values that are already set are kept.
        /// </summary>
        public void InitializeOverridableProperties()
        {
            // Every step below sits inside this try, so a missing private field or property ends
            // initialization with a trace message instead of an exception reaching the caller.
            try{
                string t = "test";
                t.Normalize();
                // Going through object lets the compiler accept a cast between unrelated classes;
                // at run time the hooked body's this is a DateTimeFormatInfo, so the cast
                // succeeds.
                DateTimeFormatInfo info = (object)this as DateTimeFormatInfo;

                // Values are read from the culture's internal table record; the code relies on the
                // framework's private field names.
                FieldInfo fieldInfo = info.GetType().GetField("m_cultureTableRecord", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // this and info are the same object, so reading through either gives the same
                // record. If the field lookup returned null, GetValue throws and the catch at the
                // end traces it before any field is filled.
                object cultureTableRecord = fieldInfo.GetValue(this);


                FieldInfo amDesignatorField = info.GetType().GetField("amDesignator", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((amDesignatorField != null) && string.IsNullOrEmpty((string)amDesignatorField.GetValue(this)))
                {
                    // S1159 and S2359 hold the AM and PM designators; "AM" and "PM" are used when
                    // those properties are not found.
                    PropertyInfo amDesignatorProperty = cultureTableRecord.GetType().GetProperty("S1159", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (amDesignatorProperty != null)
                    {
                        // The record's value is stored as returned, with no empty check, so an
                        // empty S1159 leaves amDesignator empty.
                        amDesignatorField.SetValue(info, amDesignatorProperty.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        // This fallback applies only when the record's type has no S1159 property
                        // at all, not when that property returns an empty string.
                        amDesignatorField.SetValue(info, "AM");
                    }
                }
                FieldInfo pmDesignatorField = info.GetType().GetField("pmDesignator", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // The check reads through info rather than this; both refer to the same instance,
                // so the result is the same.
                if ((pmDesignatorField != null) && string.IsNullOrEmpty((string)pmDesignatorField.GetValue(info)))
                {
                    PropertyInfo pmDesignatorProperty = cultureTableRecord.GetType().GetProperty("S2359", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (pmDesignatorProperty != null)
                    {
                        pmDesignatorField.SetValue(info, pmDesignatorProperty.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        // Same rule as the AM branch: "PM" is used only when the record's type
                        // lacks S2359.
                        pmDesignatorField.SetValue(info, "PM");
                    }
                }
                FieldInfo longTimePatternField = info.GetType().GetField("longTimePattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((longTimePatternField != null) && string.IsNullOrEmpty((string)longTimePatternField.GetValue(info)))
                {
                    // STIMEFORMAT supplies the long time pattern. The 24-hour "HH:mm:ss" fallback
                    // writes five past two in the afternoon, nine seconds, as 14:05:09.
                    PropertyInfo longTimePatternProperty = cultureTableRecord.GetType().GetProperty("STIMEFORMAT", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (longTimePatternProperty != null)
                    {
                        longTimePatternField.SetValue(info, longTimePatternProperty.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        longTimePatternField.SetValue(info, "HH:mm:ss");
                    }
                }
                FieldInfo firstDayOfWeekField = info.GetType().GetField("firstDayOfWeek", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // -1 marks firstDayOfWeek and calendarWeekRule as unset; when the table property
                // is missing, 1 is stored instead.
                if ((firstDayOfWeekField != null) && (((int)firstDayOfWeekField.GetValue(info)) == -1))
                {
                    PropertyInfo firstDayOfWeekProperty = cultureTableRecord.GetType().GetProperty("IFIRSTDAYOFWEEK", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (firstDayOfWeekProperty != null)
                    {
                        // FieldInfo.SetValue needs a value the field's type accepts; if the
                        // record's value has another type it throws, and the catch below traces
                        // the message.
                        firstDayOfWeekField.SetValue(info, firstDayOfWeekProperty.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        firstDayOfWeekField.SetValue(info, 1);
                    }
                }
                FieldInfo calendarWeekRuleField = info.GetType().GetField("calendarWeekRule", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // The same -1 rule as firstDayOfWeek applies, with IFIRSTWEEKOFYEAR as the record
                // property that supplies the week rule.
                if ((calendarWeekRuleField != null) && (((int)calendarWeekRuleField.GetValue(info)) == -1))
                {
                    PropertyInfo calendarWeekRuleProperty = cultureTableRecord.GetType().GetProperty("IFIRSTWEEKOFYEAR", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (calendarWeekRuleProperty != null)
                    {
                        calendarWeekRuleField.SetValue(info, calendarWeekRuleProperty.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        calendarWeekRuleField.SetValue(info, 1);
                    }
                }
                FieldInfo yearMonthPatternField = info.GetType().GetField("yearMonthPattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // The calendar ID is read before the three pattern blocks because all of them pass
                // it to the pattern getters and test it against the Persian calendar. If this
                // lookup throws, none of the date patterns is filled, while the designator, time
                // and week fields set above keep their values.
                PropertyInfo calendarIdProperty = info.Calendar.GetType().GetProperty("ID", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // The calendar ID is read through a non-public property and then passed to the
                // pattern getters below.
                int calendarId = (int)calendarIdProperty.GetValue(info.Calendar, null);
                if ((yearMonthPatternField != null) && string.IsNullOrEmpty((string)yearMonthPatternField.GetValue(info)))
                {
                    // When the private getter exists, it is called with the calendar ID. Otherwise
                    // the pattern stays empty and only the Persian default below can fill it.
                    MethodInfo getYearMonthPattern = info.GetType().GetMethod("GetYearMonthPattern", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string yearMonthPattern = "";
                    if (getYearMonthPattern != null)
                        yearMonthPattern = (string)getYearMonthPattern.Invoke(info, new object[] { calendarId });

                    // When the Persian calendar gets no pattern from the culture, a fixed
                    // Persian-friendly default is used.
                    if ((calendarId == (int)PersianCultureHelper.OptionalCalendars.Persian) && (string.IsNullOrEmpty(yearMonthPattern)))
                    {
                        yearMonthPattern = "MMMM yyyy";
                    }
                    // For a non-Persian calendar an empty result is stored as it is. For example,
                    // a Gregorian calendar whose getter returns nothing leaves yearMonthPattern
                    // empty after this step.
                    yearMonthPatternField.SetValue(info, yearMonthPattern);
                }
                FieldInfo shortDatePatternField = info.GetType().GetField("shortDatePattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);                
                if ((shortDatePatternField != null) && string.IsNullOrEmpty((string)shortDatePatternField.GetValue(info)))
                {
                    // The same lookup, call and Persian fallback as the year-month block, this
                    // time with the private short date getter.
                    MethodInfo getShortDatePattern = info.GetType().GetMethod("GetShortDatePattern", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string shortDatePattern = "";
                    if (getShortDatePattern != null)
                        shortDatePattern = (string)getShortDatePattern.Invoke(info, new object[] { calendarId });
                    if ((calendarId == (int)PersianCultureHelper.OptionalCalendars.Persian) && string.IsNullOrEmpty(shortDatePattern))
                    {
                        // Year first with slashes: year 1400, month 2 and day 5 are written as
                        // 1400/02/05.
                        shortDatePattern = "yyyy/MM/dd";
                    }
                    // As with the year-month block, a non-Persian calendar with an empty result
                    // keeps shortDatePattern empty.
                    shortDatePatternField.SetValue(info, shortDatePattern);
                }
                FieldInfo longDatePatternField = info.GetType().GetField("longDatePattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((longDatePatternField != null) && string.IsNullOrEmpty((string)longDatePatternField.GetValue(info)))
                {
                    MethodInfo getLongDatePattern = info.GetType().GetMethod("GetLongDatePattern", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string longDatePattern = "";
                    if (getLongDatePattern != null)
                        longDatePattern = (string)getLongDatePattern.Invoke(info, new object[] { calendarId }); 
                    if ((calendarId == (int)PersianCultureHelper.OptionalCalendars.Persian) && string.IsNullOrEmpty(longDatePattern))
                    {
                        // dddd gives the full weekday name and MMMM the full month name from the
                        // culture, so the long form reads weekday, two-digit day, month name,
                        // four-digit year.
                        longDatePattern = "dddd dd MMMM yyyy";
                    }
                    longDatePatternField.SetValue(info, longDatePattern);
                }
            }
            catch (Exception ex) {
                // Only the message is traced. Fields filled before the failure keep their new
                // values, and the ones after it stay as they were.
                Utils.TraceError("Cannot initialize the date format: {0}", ex.Message);
            }
            
        }

        /// <summary>
        /// An empty long date pattern is replaced with "dddd dd MM yyyy" before it is returned; the
        /// value is stored on the instance, so the fallback is applied once.
        /// </summary>
        public string get_LongDatePattern(){
            // Unlike the lookups in the initialization bodies, this one omits SetField; the
            // FieldInfo it returns can still be written through SetValue.
            FieldInfo info =this.GetType().GetField("longDatePattern",  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField);
            if ((info != null) && string.IsNullOrEmpty((string)info.GetValue(this))){
                // MM here gives the month number, while initialization's Persian default "dddd dd
                // MMMM yyyy" gives the month name. Month 2 is written as 02 here, but as the
                // month's name after initialization.
                info.SetValue(this, "dddd dd MM yyyy");
            }
            // The field is read again after the possible write, so the caller gets the stored
            // value, patched or not.
            return ((string)info.GetValue(this));
        }

        /// <summary>
        /// An empty year-month pattern becomes "MMMM yyyy" and is stored on the instance.
        /// </summary>
        public string get_YearMonthPattern()
        {
            FieldInfo info = this.GetType().GetField("yearMonthPattern", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField);
            if ((info != null) && string.IsNullOrEmpty((string)info.GetValue(this)))
            {
                // This is the same text as the Persian default used during initialization, but
                // here it applies whatever the calendar.
                info.SetValue(this, "MMMM yyyy");
            }
            return ((string)info.GetValue(this));
        }

        /// <summary>
        /// An empty short date pattern becomes "dd/MM/yyyy", which differs from the "yyyy/MM/dd"
        /// set for the Persian calendar during initialization.
        /// </summary>
        public string get_ShortDatePattern()
        {
            FieldInfo info = this.GetType().GetField("shortDatePattern", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField);
            if ((info != null) && string.IsNullOrEmpty((string)info.GetValue(this)))
            {
                // Day first: day 5, month 2, year 1400 is written as 05/02/1400, the reverse order
                // of the Persian initialization default.
                info.SetValue(this, "dd/MM/yyyy");
            }
            return ((string)info.GetValue(this));
        }

        /// <summary>
        /// Same filling rules as InitializeOverridableProperties, with an AppDomain trace added;
        /// GetTargetModule never hooks this variant.
        /// </summary>
        public void InitializeOverridableProperties1()
        {
            // Unlike the first variant, the catch at the end is empty, so a failure writes no
            // trace and leaves the remaining fields unfilled.
            try
            {
                string t = "ll";
                t.Normalize();
                InvokeHelper helper = new InvokeHelper(this);
                // The record is read here through InvokeHelper and read again below by plain
                // reflection. Only the second read feeds the table lookups.
                object fieldVal = helper.GetField("m_cultureTableRecord");
                
                // The AppDomain trace is written before any field of the target instance is read
                // or changed.
                PrintAppDomain();
                DateTimeFormatInfo info = (object)this as DateTimeFormatInfo;
                __GetField(info.GetType(), "m_cultureTableRecord");
                
                FieldInfo fieldInfo = info.GetType().GetField("m_cultureTableRecord", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object cultureTableRecord = fieldInfo.GetValue(this);


                // From here the steps follow InitializeOverridableProperties field by field: the
                // same empty and -1 checks, the same record properties, and the same fallback
                // values.
                FieldInfo info2 = info.GetType().GetField("amDesignator", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info2 != null) && string.IsNullOrEmpty((string)info2.GetValue(this)))
                {
                    PropertyInfo property = cultureTableRecord.GetType().GetProperty("S1159", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null)
                    {
                        info2.SetValue(info, property.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        info2.SetValue(info, "AM");
                    }
                }
                FieldInfo info3 = info.GetType().GetField("pmDesignator", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info3 != null) && string.IsNullOrEmpty((string)info3.GetValue(info)))
                {
                    PropertyInfo info5 = cultureTableRecord.GetType().GetProperty("S2359", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info5 != null)
                    {
                        info3.SetValue(info, info5.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        info3.SetValue(info, "PM");
                    }
                }
                FieldInfo info6 = info.GetType().GetField("longTimePattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info6 != null) && string.IsNullOrEmpty((string)info6.GetValue(info)))
                {
                    PropertyInfo info7 = cultureTableRecord.GetType().GetProperty("STIMEFORMAT", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info7 != null)
                    {
                        info6.SetValue(info, info7.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        info6.SetValue(info, "HH:mm:ss");
                    }
                }
                FieldInfo info8 = info.GetType().GetField("firstDayOfWeek", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info8 != null) && (((int)info8.GetValue(info)) == -1))
                {
                    PropertyInfo info9 = cultureTableRecord.GetType().GetProperty("IFIRSTDAYOFWEEK", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info9 != null)
                    {
                        info8.SetValue(info, info9.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        info8.SetValue(info, 1);
                    }
                }
                FieldInfo info10 = info.GetType().GetField("calendarWeekRule", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info10 != null) && (((int)info10.GetValue(info)) == -1))
                {
                    PropertyInfo info11 = cultureTableRecord.GetType().GetProperty("IFIRSTWEEKOFYEAR", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info11 != null)
                    {
                        info10.SetValue(info, info11.GetValue(cultureTableRecord, null));
                    }
                    else
                    {
                        info10.SetValue(info, 1);
                    }
                }
                FieldInfo info12 = info.GetType().GetField("yearMonthPattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                PropertyInfo info13 = info.Calendar.GetType().GetProperty("ID", BindingFlags.SetProperty | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // As in the first variant, the calendar ID is read once and shared by the three
                // pattern blocks that follow. A throw here skips all of them.
                int calendarId = (int)info13.GetValue(info.Calendar, null);
                if ((info12 != null) && string.IsNullOrEmpty((string)info12.GetValue(info)))
                {
                    MethodInfo info14 = info.GetType().GetMethod("GetYearMonthPattern", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string yearMonthPattern = "";
                    if (info14 != null)
                        yearMonthPattern = (string)info14.Invoke(info, new object[] { calendarId });
                    if ((calendarId == (int)PersianCultureHelper.OptionalCalendars.Persian) && (string.IsNullOrEmpty(yearMonthPattern)))
                    {
                        yearMonthPattern = "MMMM yyyy";
                    }
                    info12.SetValue(info, yearMonthPattern);
                }
                FieldInfo info16 = info.GetType().GetField("shortDatePattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info16 != null) && string.IsNullOrEmpty((string)info16.GetValue(info)))
                {
                    MethodInfo info17 = info.GetType().GetMethod("GetShortDatePattern", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string shortDatePattern = "";
                    if (info17 != null)
                        shortDatePattern = (string)info17.Invoke(info, new object[] { calendarId });
                    // Only the Persian calendar gets a default here; other calendars keep an empty
                    // result.
                    if ((calendarId == (int)PersianCultureHelper.OptionalCalendars.Persian) && string.IsNullOrEmpty(shortDatePattern))
                    {
                        shortDatePattern = "yyyy/MM/dd";
                    }
                    info16.SetValue(info, shortDatePattern);
                }
                FieldInfo info18 = info.GetType().GetField("longDatePattern", BindingFlags.SetField | BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if ((info18 != null) && string.IsNullOrEmpty((string)info18.GetValue(info)))
                {
                    MethodInfo info19 = info.GetType().GetMethod("GetLongDatePattern", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string longDatePattern = "";
                    if (info19 != null)
                        longDatePattern = (string)info19.Invoke(info, new object[] { calendarId });
                    if ((calendarId == (int)PersianCultureHelper.OptionalCalendars.Persian) && string.IsNullOrEmpty(longDatePattern))
                    {
                        longDatePattern = "dddd dd MMMM yyyy";
                    }
                    info18.SetValue(info, longDatePattern);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The DateFormatInfoOverride setting picks the hooks: "0" adds none, "1" hooks
        /// initialization, and "2" hooks the three pattern getters. Any other value is traced and
        /// adds no hooks.
        /// </summary>
        public static TargetAssembly GetTargetModule(){
            // SingleDomain is only traced; it plays no part in choosing which hooks are added.
            bool singleDomain = HookingInstance.CurrentInstance.HookingConfig.Settings.SingleDomain;
            // The raw setting is traced without trimming, so surrounding spaces show in the log
            // even though the switch below still matches the value.
            string option  = HookingInstance.CurrentInstance.HookingConfig.Settings.DateFormatInfoOverride;
            Utils.TraceDebug("SingleDomain: {0}, Option :{1}", singleDomain, option);
            // Hooks are registered against the assembly that defines DateTimeFormatInfo,
            // identified by its full name.
            TargetAssembly target = new TargetAssembly(typeof(DateTimeFormatInfo).Assembly.FullName);
            
            // Trim lets settings with surrounding spaces still match; a null option throws here.
            switch (option.Trim())
            {
                case "0":
                    // With "0" the returned target carries no hooks for this type.
                    Utils.TraceDebug("Opt2 is zero no DateTimeFormatInfo overrides");
                    break;
                case "1":
                    Utils.TraceDebug("Opt2 is (1) InitializeOverridableProperties will be overrided.");
                    // Each AddTargetHook pairs the framework member, given first, with its
                    // same-named replacement in this class, given second.
                    target.AddTargetHook(
                        new ManagedMethodDef(typeof(DateTimeFormatInfo), "InitializeOverridableProperties"),
                        new ManagedMethodDef(typeof(_DateTimeFormatInfo), "InitializeOverridableProperties"));
                    break;
                case "2":
                    Utils.TraceDebug("Opt2 is (2) get_LongDatePattern... will be overrided.");
                    // Options "1" and "2" exclude each other. With "2" initialization is not
                    // hooked, and an empty pattern is instead patched when it is read. The setters
                    // of these patterns are not hooked.
                    target.AddTargetHook(
                        new ManagedMethodDef(typeof(DateTimeFormatInfo), "get_LongDatePattern"),
                        new ManagedMethodDef(typeof(_DateTimeFormatInfo), "get_LongDatePattern"));
                    target.AddTargetHook(
                        new ManagedMethodDef(typeof(DateTimeFormatInfo), "get_YearMonthPattern"),
                        new ManagedMethodDef(typeof(_DateTimeFormatInfo), "get_YearMonthPattern"));
                    target.AddTargetHook(
                        new ManagedMethodDef(typeof(DateTimeFormatInfo), "get_ShortDatePattern"),
                        new ManagedMethodDef(typeof(_DateTimeFormatInfo), "get_ShortDatePattern"));
                    break;
                default:
                    // An unrecognized value such as "3", or an empty or all-space setting that
                    // trims to an empty string, ends here.
                    Utils.TraceDebug("Invalid Opt2:{0}. DateTimeFormatInfo", option);
                    break;
            }
            // The target is returned in every case, even when no hook was added to it.
            return target;
        }
    }
}
