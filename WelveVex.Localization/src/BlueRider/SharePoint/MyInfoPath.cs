/*
 * Replaces three InfoPath server date-formatting routines and registers them with GetTargetModule,
 * which pairs each named target method with a method of this class.
 * GetCultureInfoFromLCIDAndCalendarType turns an LCID and SharePoint calendar type into a
 * CultureInfo with a matching calendar. Unformat uses that culture to parse a displayed date back
 * into the ISO 8601 text that the private TryParseIso8601 and Iso8601Format produce. Generate
 * writes a JavaScript object of culture data; the private helpers build its arrays and
 * regular-expression strings, and several forward to CultureDataBuilder statics through an
 * InvokeHelper bound to that type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

using WelveVex.HookingLibrary;
using BlueRider.Sharepoint;
using WelveVex.BlueRider;
using WelveVex.BlueRider.Attributes;

using WelveVex.HookingLibrary.IL;

namespace WelveVex.BlueRider.SharePoint
{
    [Rider]
    public class MyInfoPath
    {
      
        [Rider("Microsoft.Office.InfoPath.Server.Controls.DateFormattingInfo.GetCultureInfoFromLCIDAndCalendarType")]
		public static  CultureInfo Microsoft_Office_InfoPath_Server_Controls_DateFormattingInfo_GetCultureInfoFromLCIDAndCalendarType(int lcid, Microsoft.SharePoint.SPCalendarType calendarId)
		{
            string methodName = "GetCultureInfoFromLCIDAndCalendarType";
            CultureInfo ci = null;
            try
            {
                // Only the Gregorian and default cases use the lcid argument; the other calendar
                // types pick a fixed culture name and ignore it.
                switch (calendarId)
                {
                    case (Microsoft.SharePoint.SPCalendarType.Gregorian):
                        ci = new CultureInfo(lcid, false);
                        // LCID 1065 gets the USEnglish Gregorian variant; every other LCID gets
                        // the default localized one.
                        Calendar gregCalendar = (lcid != 1065) ? new GregorianCalendar() : new GregorianCalendar(GregorianCalendarTypes.USEnglish);
                        ci.DateTimeFormat.Calendar = gregCalendar;
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.Japan):
                        ci = new CultureInfo("ja-JP");
                        Calendar jpCalendar = new JapaneseCalendar();
                        ci.DateTimeFormat.Calendar = jpCalendar;
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.Taiwan):
                        ci = new CultureInfo("zh-TW");
                        Calendar twCalendar = new TaiwanCalendar();
                        ci.DateTimeFormat.Calendar = twCalendar;
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.Korea):
                        ci = new CultureInfo("ko-KR");
                        Calendar koCalendar = new KoreanCalendar();
                        ci.DateTimeFormat.Calendar = koCalendar;
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.Hijri):
                        // The Hijri calendar type is answered with the fa-IR culture, and
                        // PersianCalendarHelper sets its calendar and format data.
                        ci = new CultureInfo("fa-IR", false);
                        ci = PersianCalendarHelper.SetPersianCalendar(ci, new DateTimeFormatInfo());
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.Thai):
                        ci = new CultureInfo("th-TH");
                        Calendar thaiCalendar = new ThaiBuddhistCalendar();
                        ci.DateTimeFormat.Calendar = thaiCalendar;
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.Hebrew):
                        ci = new CultureInfo("he-IL");
                        Calendar hebCalendar = new HebrewCalendar();
                        ci.DateTimeFormat.Calendar = hebCalendar;
                        break;
                    case (Microsoft.SharePoint.SPCalendarType.SakaEra):
                        ci = new CultureInfo("hi-IN");
                        Calendar gregUSEnCalendar = new GregorianCalendar();
                        // Two-digit years then fall in 1861 to 1960: "60" parses as 1960 and "61"
                        // as 1861.
                        gregUSEnCalendar.TwoDigitYearMax = 1960;
                        ci.DateTimeFormat.Calendar = gregUSEnCalendar;
                        break;
                    default:
                        ci = new CultureInfo(lcid, false);
                        Calendar genericcalendar = new GregorianCalendar();
                        ci.DateTimeFormat.Calendar = genericcalendar;
                        break;
                };
            }
            catch (Exception ex)
            {
                // An exception is traced, not rethrown; if a CultureInfo constructor threw, ci is
                // still null and null is returned.
                Utils.TraceWarning("An error occured in {0}. Message:{1}", new Object[] { methodName, ex.Message });
            }
            return ci;

            
        }



        [Rider("Microsoft.Office.InfoPath.Server.Controls.DateFormattingInfo.Unformat")]
        public string Unformat(string formattedValue)
		{		
            // date stays the empty string until a parse succeeds; the tryParseArgs array also
            // captures these initial values.
            DateTime dateTime = DateTime.Now;
			string date = "";
			int dataTypeA = 3;
			int dataTypeB = 1;
			int dataTypeC = 2;

			try
			{
                // The helper wraps this, which at run time is the DateFormattingInfo instance, so
                // its private fields, properties and methods can be reached by name.
                InvokeHelper helper = new InvokeHelper(this);
                int _dataType = (int)helper.GetField("_dataType");
                string dateFormat = (string)helper.Invoke("GetDateFormat");

				// Data types other than 1, 2 and 3 are returned unchanged, without parsing.
				if (_dataType != dataTypeA && _dataType != dataTypeB && _dataType != dataTypeC)
				{
					return formattedValue;
				}
                CultureInfo cultureInfoFromLCIDAndCalendarType = (CultureInfo)helper.InvokeStatic("GetCultureInfoFromLCIDAndCalendarType",(int)helper.GetProperty("Lcid"),(Microsoft.SharePoint.SPCalendarType)helper.GetProperty("CalendarType"));
                // ReplaceNonLatinDigitsAndPunctuation is looked up as a static on the base type of
                // the runtime type, not on the runtime type itself.
                InvokeHelper baseTypeHelper = new InvokeHelper(null, GetType().BaseType);
                string formattedDateStr = (string)baseTypeHelper.InvokeStatic("ReplaceNonLatinDigitsAndPunctuation", formattedValue);
                string timezone = (string)helper.InvokeStatic("GetTimezone", formattedDateStr);
				// The timezone text is cut out before parsing and appended again to the result.
				string dateTimeStr = string.IsNullOrEmpty(timezone) ? formattedDateStr : formattedDateStr.Replace(timezone, null);
				// TryParseIso8601 writes its outputs back into slots 1 and 2 of this array through
				// the by-ref invoke; they are read back from there on success.
				object[] tryParseArgs = new object[]
				{
				dateTimeStr,
				dateTime,
				date
				};

                // For the Persian case the culture gets ar-SA date patterns and TwoDigitYearMax
                // 1400, so "99" becomes 1399, "00" 1400 and "01" 1301. Replacing "MM" with "M"
                // lets the exact parse accept one-digit months: "dd/MM/yyyy" becomes "dd/M/yyyy",
                // which matches both "05/7/1399" and "05/07/1399".
                if (cultureInfoFromLCIDAndCalendarType.LCID == 1065 && cultureInfoFromLCIDAndCalendarType.DateTimeFormat.Calendar.GetType() == typeof(PersianCalendar))
                {
                    CultureInfo arabicCulture = new CultureInfo("ar-SA");
                    cultureInfoFromLCIDAndCalendarType.DateTimeFormat.ShortDatePattern = arabicCulture.DateTimeFormat.ShortDatePattern;
                    cultureInfoFromLCIDAndCalendarType.DateTimeFormat.LongDatePattern = arabicCulture.DateTimeFormat.LongDatePattern;
                    cultureInfoFromLCIDAndCalendarType.DateTimeFormat.FullDateTimePattern = arabicCulture.DateTimeFormat.FullDateTimePattern;
                    cultureInfoFromLCIDAndCalendarType.DateTimeFormat.Calendar.TwoDigitYearMax = 1400;
                    dateFormat = dateFormat.Replace("MM", "M");
                }




                if (!(bool)helper.InvokeByRef("TryParseIso8601", ref tryParseArgs))
				{							
                    // Data type C parses with AllowLeadingWhite, AllowTrailingWhite and
                    // NoCurrentDateDefault. The other types use no flags.
                    DateTimeStyles styles = (_dataType == dataTypeC) ? DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.NoCurrentDateDefault : DateTimeStyles.None;
                    // Three attempts in order, stopping at the first success: an exact parse with
                    // the control's format, then a culture-aware general parse, each of which must
                    // pass ValidateUnformatedDate, then a general parse with the Gregorian culture
                    // for the same LCID, which is not validated.
                    if (
                        (!DateTime.TryParseExact(dateTimeStr, dateFormat, cultureInfoFromLCIDAndCalendarType, styles, out dateTime) || !(bool)helper.InvokeStatic("ValidateUnformatedDate", dateTime, cultureInfoFromLCIDAndCalendarType)) 
                        && (!DateTime.TryParse(dateTimeStr, cultureInfoFromLCIDAndCalendarType, styles, out dateTime) || !(bool)helper.InvokeStatic("ValidateUnformatedDate", dateTime, cultureInfoFromLCIDAndCalendarType)) 
                        && !DateTime.TryParse(dateTimeStr, (CultureInfo)helper.InvokeStatic("GetCultureInfoFromLCIDAndCalendarType", (int)helper.GetProperty("Lcid"),Microsoft.SharePoint.SPCalendarType.Gregorian), styles, out dateTime))
					{
                            // When every attempt fails, the input comes back unchanged.
                            return formattedValue;
					}
					// The parsed value is written in the control's ISO 8601 format with the
					// invariant culture, so the digits and separators do not depend on the current
					// culture.
					date = dateTime.ToString((string)helper.GetProperty("Iso8601Format"), CultureInfo.InvariantCulture);
				}
				else
				{
					dateTime = (DateTime)tryParseArgs[1];
					date = (string)tryParseArgs[2];
				}
				// A non-null timezone is appended, including an empty one, which adds nothing.
				if (timezone != null)
				{
					date += timezone;					
				}
                return date;
			}
			catch (Exception ex)
			{
                // Every step that can throw runs before date is assigned, so after a traced
                // exception the method returns the empty string.
                Utils.TraceWarning("An error occured : {0}", new Object[] { ex.Message });
			}



			return date;
            
		}


		/// <summary>
		/// Joins the escaped ignorable strings with "|" and removes the trailing bar, so "de" and
		/// "h" give "de|h" and an empty list gives "".
		/// </summary>
		private static string GenerateIgnorableDateformatStringsRegex(CultureInfo culture, InvokeHelper helper)
		{
			StringBuilder sb = new StringBuilder();
			string[] ignorableStrings = GenerateIgnorableStrings(culture, helper);
			foreach (string ignorableString in ignorableStrings)
			{
				sb.Append(Regex.Escape(ignorableString));
				sb.Append("|");
			}
			if (sb.Length > 0)
			{
				sb.Length--;
			}
			return sb.ToString();
		}

        /// <summary>
        /// Writes one JavaScript assignment; name "x" with data {"Sun","Mon"} produces x=new
        /// Array("Sun","Mon"); and an empty array produces x=new Array();.
        /// </summary>
        private static void OutputArray(StreamWriter outputText, string name, string[] data)
		{
			outputText.Write("{0}=new Array(", name);
			for (int i = 0; i < data.Length; i++)
			{
				if (i != 0)
				{
					outputText.Write(",");
				}
				outputText.Write("\"{0}\"", data[i]);
			}
			outputText.WriteLine(");");
		}

        /// <summary>
        /// Collects group-1 captures of CultureDataBuilder's IgnorableStringsRegex across every
        /// date/time pattern of the culture, with '.', '-', '/' and '\' removed and whitespace
        /// trimmed. Each kept string is non-empty and appears once, in order of first appearance.
        /// </summary>
        private static string[] GenerateIgnorableStrings(CultureInfo culture, InvokeHelper helper)
		{
			List<string> list = new List<string>();
            System.Text.RegularExpressions.Regex ignorableStringRegex = (System.Text.RegularExpressions.Regex)helper.StaticGetField("IgnorableStringsRegex");

			
			string[] allDateTimePatterns = culture.DateTimeFormat.GetAllDateTimePatterns();
			Match match;
			string item;
			foreach (string rawPattern in allDateTimePatterns)
			{
				match = ignorableStringRegex.Match(rawPattern);
				if (match != null && match.Groups[1].Captures != null)
				{
					foreach (Capture capture in match.Groups[1].Captures)
					{
						item = capture.Value.Replace(".", "").Replace("-", "").Replace("/", "").Replace("\\", "")
							.Trim();
						if (!(string.IsNullOrEmpty(item) || list.Contains(item)))
						{
							list.Add(item);
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Builds an alternation of each non-empty long name followed by its short name at the same
		/// index, so {"Sunday","Monday"} with {"Sun","Mon"} gives "Sunday|Sun|Monday|Mon".
		/// shortNames needs at least as many entries as longNames.
		/// </summary>
		private static string BuildAnyMonthDayRegExp(string[] longNames, string[] shortNames)
		{
			StringBuilder regExp = new StringBuilder();
			for (int i = 0; i < longNames.Length; i++)
			{
				if (!string.IsNullOrEmpty(longNames[i]))
				{
					// A bar is only added once something has been written; an empty first long
					// name adds neither a name nor a bar.
					if (regExp.Length > 1)
					{
						regExp.Append('|');
					}
					regExp.Append(Regex.Escape(longNames[i]));
					regExp.Append('|');
					regExp.Append(Regex.Escape(shortNames[i]));
				}
			}
			return regExp.ToString();
		}


        /// <summary>
        /// Writes one case-insensitive, fully anchored RegExp per month index, alternating the
        /// abbreviated, abbreviated genitive, full and full genitive names; "Jan", "Jan",
        /// "January", "January" produce new RegExp("^(Jan|Jan|January|January)$", "i"). The loop
        /// runs over the abbreviated names, so the other three arrays need at least as many
        /// entries.
        /// </summary>
        private static void BuildMonthRegExp(StreamWriter outputText, string name, DateTimeFormatInfo dateTimeFormatInfo)
		{
			string[] shortNames = dateTimeFormatInfo.AbbreviatedMonthNames;
			string[] shortGenitiveNames = dateTimeFormatInfo.AbbreviatedMonthGenitiveNames;
			string[] longNames = dateTimeFormatInfo.MonthNames;
			string[] longGenitiveNames = dateTimeFormatInfo.MonthGenitiveNames;
			outputText.Write("{0}=new Array(", name);
			for (int i = 0; i < shortNames.Length; i++)
			{
				if (i != 0)
				{
					outputText.Write(",");
				}
				outputText.Write("new RegExp(\"^({0}|{1}|{2}|{3})$\", \"i\")", new object[]
				{
				shortNames[i],
				shortGenitiveNames[i],
				longNames[i],
				longGenitiveNames[i]
				});
			}
			outputText.WriteLine(");");
		}

        /// <summary>
        /// This and the next two helpers forward their arguments unchanged to the same-named static
        /// method of the type bound to helper.
        /// </summary>
        private static void BuildDayRegExp(StreamWriter outputText, string name, string[] longNames, string[] shortNames, InvokeHelper helper)
		{
            helper.InvokeStatic("BuildDayRegExp", new Object[] { outputText, name, longNames, shortNames});
		}


        private static void BuildUnformatDateRegExp(StreamWriter outputText, string name, CultureInfo culture, InvokeHelper helper)
        {
            helper.InvokeStatic("BuildUnformatDateRegExp", new object[] { outputText, name, culture });
        }


        private static void BuildUnformatTimeRegExp(StreamWriter outputText, string name, CultureInfo culture, InvokeHelper helper)
		{
            helper.InvokeStatic("BuildUnformatTimeRegExp", new object[] { outputText, name, culture });
		}

        internal static void Generate(CultureInfo culture, StreamWriter outputText, out string variableName)
		{
			// The clone is changed below, so the caller's culture keeps its own patterns; the
			// short, long and year-month patterns are then set to fixed values for every culture.
			culture = (CultureInfo)culture.Clone();
			culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
			culture.DateTimeFormat.LongDatePattern = "dddd dd MM yyyy";
			culture.DateTimeFormat.YearMonthPattern = "MMMM yyyy";
			// Bound by assembly-qualified name, so the InfoPath server assembly of that exact
			// version must be loadable.
			Type type = Type.GetType("Microsoft.Office.InfoPath.Server.Runtime.CultureDataBuilder, Microsoft.Office.InfoPath.Server, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c");
			InvokeHelper helper = new InvokeHelper(null, type);
			// Every value is written as a member of one object named after the LCID; LCID 1065
			// gives "dateTime1065" and members such as dateTime1065.k_objNamesOfDays.
			string variableNameBase = "dateTime" + culture.LCID.ToString(CultureInfo.InvariantCulture);
			outputText.WriteLine("// culture info for {0}", culture.EnglishName);
			outputText.WriteLine("var {0}=new Object;", variableNameBase);
			string variableNamePrefix = variableNameBase + ".";
			OutputArray(outputText, variableNamePrefix + "k_objAbbreviationsOfDays", culture.DateTimeFormat.AbbreviatedDayNames);
			OutputArray(outputText, variableNamePrefix + "k_objNamesOfDays", culture.DateTimeFormat.DayNames);
			OutputArray(outputText, variableNamePrefix + "k_objAbbreviationsOfMonths", culture.DateTimeFormat.AbbreviatedMonthNames);
			OutputArray(outputText, variableNamePrefix + "k_objNamesOfMonths", culture.DateTimeFormat.MonthNames);
			OutputArray(outputText, variableNamePrefix + "k_objAbbrevMonthGenitiveNames", culture.DateTimeFormat.AbbreviatedMonthGenitiveNames);
			OutputArray(outputText, variableNamePrefix + "k_objMonthGenitiveNames", culture.DateTimeFormat.MonthGenitiveNames);
			OutputArray(outputText, variableNamePrefix + "k_arrIgnorableStrings", GenerateIgnorableStrings(culture, helper));
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_reIgnorableDateformatStrings", GenerateIgnorableDateformatStringsRegex(culture,helper));
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_strLanguage", culture.TwoLetterISOLanguageName);
            string formattingLiterals = (string)helper.StaticGetField("RegExpFormattingLiterals");
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_reIgnorableStrings", Regex.Escape(formattingLiterals));
            
			// The era name comes from culture.Calendar, the culture's own calendar, while
			// TwoDigitYearMax below comes from DateTimeFormat.Calendar; CalendarType is written as
			// the calendar object's ToString() text.
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_strEraInfo", culture.DateTimeFormat.GetEraName(culture.Calendar.Eras[0]));
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "Lcid", culture.LCID.ToString(CultureInfo.InvariantCulture));
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "CalendarType", culture.Calendar.ToString());
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "AMDesignator", culture.DateTimeFormat.AMDesignator);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "PMDesignator", culture.DateTimeFormat.PMDesignator);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_intTwoDigitYearMax", culture.DateTimeFormat.Calendar.TwoDigitYearMax);
			outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intFirstDayOfWeek", (int)culture.DateTimeFormat.FirstDayOfWeek);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_strDateSeparator", culture.DateTimeFormat.DateSeparator);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_strTimeSeparator", culture.DateTimeFormat.TimeSeparator);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "formatLongDate", culture.DateTimeFormat.LongDatePattern);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "formatShortDate", culture.DateTimeFormat.ShortDatePattern);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "formatMonthYear", culture.DateTimeFormat.YearMonthPattern);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "formatLongTime", culture.DateTimeFormat.LongTimePattern);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "formatShortTime", culture.DateTimeFormat.ShortTimePattern);
			outputText.WriteLine("{0}=\"{1}\"; ", variableNamePrefix + "k_objAnyNamesOfDays", BuildAnyMonthDayRegExp(culture.DateTimeFormat.DayNames, culture.DateTimeFormat.AbbreviatedDayNames));
			BuildMonthRegExp(outputText, variableNamePrefix + "k_objMonthREs", culture.DateTimeFormat);
            BuildDayRegExp(outputText, variableNamePrefix + "k_objDayREs", culture.DateTimeFormat.DayNames, culture.DateTimeFormat.AbbreviatedDayNames, helper);
            BuildUnformatDateRegExp(outputText, variableNamePrefix + "k_objDateInfo", culture, helper);
            BuildUnformatTimeRegExp(outputText, variableNamePrefix + "k_strUnformatTime", culture, helper);
            
            
            // Separator and grouping values are encoded by static methods of NumberFormattingInfo,
            // reached the same way as CultureDataBuilder.
            Type numberFormattingInfoType = Type.GetType("Microsoft.Office.InfoPath.Server.Controls.NumberFormattingInfo, Microsoft.Office.InfoPath.Server, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c");
            InvokeHelper numberHelper = new InvokeHelper(null, numberFormattingInfoType);

            outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intDecimalSeparator", (int)numberHelper.InvokeStatic("ParseSeparatorString", culture.NumberFormat.NumberDecimalSeparator));
			outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intGroupSeparator", (int)numberHelper.InvokeStatic("ParseSeparatorString", culture.NumberFormat.NumberGroupSeparator));
			// The non-negative number format is always written as 0, whatever the culture says.
			outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intNonNegativeFormat", 0);
			outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intCurrencyNonNegativeFormat", culture.NumberFormat.CurrencyPositivePattern);
			outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intNegativeFormat", culture.NumberFormat.NumberNegativePattern);
			outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intCurrencyNegativeFormat", culture.NumberFormat.CurrencyNegativePattern);
            outputText.WriteLine("{0}={1}; ", variableNamePrefix + "k_intGrouping", numberHelper.InvokeStatic("EncodeNumberGroupSizes", culture));
			// variableName is set only here, after all output is written, so the caller gets the
			// object's name only if every write succeeded.
			variableName = variableNameBase;
		}

        /// <summary>
        /// Each target is named by type and method strings, and each replacement by its method name
        /// on this class, so renaming any of the three replacement methods breaks its pairing.
        /// </summary>
        public static TargetAssembly GetTargetModule()
        {
            TargetAssembly module = new TargetAssembly("Microsoft.Office.InfoPath.Server, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c");
            module.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.InfoPath.Server.Controls.DateFormattingInfo", "GetCultureInfoFromLCIDAndCalendarType"),
                new ManagedMethodDef(typeof(MyInfoPath), "Microsoft_Office_InfoPath_Server_Controls_DateFormattingInfo_GetCultureInfoFromLCIDAndCalendarType"));
            module.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.InfoPath.Server.Controls.DateFormattingInfo", "Unformat"),
                new ManagedMethodDef(typeof(MyInfoPath), "Unformat"));
            module.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.InfoPath.Server.Runtime.CultureDataBuilder", "Generate"),
                new ManagedMethodDef(typeof(MyInfoPath), "Generate"));
            return module;
        }

    }
}
