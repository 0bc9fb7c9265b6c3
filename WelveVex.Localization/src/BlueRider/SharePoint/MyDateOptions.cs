/*
 * Reworks SharePoint DateOptions date handling so that, under the Hijri calendar type, cultures
 * and parsing use a Persian calendar. Each Rider-marked method names a DateOptions method and
 * reads or writes that object's private fields through InvokeHelper, with this cast to
 * DateOptions. The two SetCalendarType methods settle m_CalendarType and m_CultureInfo, and both
 * pass the culture through CultureFinalFixups before storing it. ParseSelectedDate later reads
 * those fields to turn a string into m_SelectedDate, trying ISO 8601, the short date pattern and
 * .NET parsing in that order.
 */
using WelveVex.BlueRider.Attributes;
using WelveVex.HookingLibrary;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace WelveVex.BlueRider.SharePoint
{
	[Rider]
	public class MyDateOptions
	{

		/// <summary>
		/// Adjusts names, designators and patterns by LCID and calendar. A culture other than LCID
		/// 1065 that uses a Hijri or Persian calendar takes CustomPersianCulture's names and fixed
		/// patterns. An LCID 1065 culture on any other calendar, such as Gregorian, takes all of
		/// them, genitive names included, from a new LCID 1033 culture. LCID 1065 on a Persian
		/// calendar matches neither branch and is returned as it is. A read-only culture throws on
		/// its first assignment, and the empty catch returns it unchanged.
		/// </summary>
		private CultureInfo CultureFinalFixups(CultureInfo info)
		{
			try
			{
				if (info.LCID != 1065)
				{
					if (info.DateTimeFormat.Calendar.GetType() == typeof(HijriCalendar) || info.DateTimeFormat.Calendar.GetType() == typeof(PersianCalendar))
					{
						info.DateTimeFormat.AbbreviatedDayNames = CustomCulture.CustomPersianCulture.AbbreviatedDayNames;
						info.DateTimeFormat.ShortestDayNames = CustomCulture.CustomPersianCulture.ShortestDayNames;
						info.DateTimeFormat.AbbreviatedMonthNames = CustomCulture.CustomPersianCulture.AbbreviatedMonthNames;
						info.DateTimeFormat.AMDesignator = CustomCulture.CustomPersianCulture.AMDesignator;
						info.DateTimeFormat.PMDesignator = CustomCulture.CustomPersianCulture.PMDesignator;
						info.DateTimeFormat.DayNames = CustomCulture.CustomPersianCulture.DayNames;
						info.DateTimeFormat.MonthNames = CustomCulture.CustomPersianCulture.MonthNames;
						info.DateTimeFormat.LongDatePattern = "dddd dd MM yyyy";
						info.DateTimeFormat.YearMonthPattern = "MMMM yyyy";
						info.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
					}
				}
				if (info.LCID == 1065 && info.DateTimeFormat.Calendar.GetType() != typeof(HijriCalendar) && info.DateTimeFormat.Calendar.GetType() != typeof(PersianCalendar))
				{
					var cultureInfo = new CultureInfo(1033);
					var dateTimeFormat = cultureInfo.DateTimeFormat;
					info.DateTimeFormat.AbbreviatedDayNames = dateTimeFormat.AbbreviatedDayNames;
					info.DateTimeFormat.ShortestDayNames = dateTimeFormat.ShortestDayNames;
					info.DateTimeFormat.AbbreviatedMonthNames = dateTimeFormat.AbbreviatedMonthNames;
					info.DateTimeFormat.AMDesignator = dateTimeFormat.AMDesignator;
					info.DateTimeFormat.PMDesignator = dateTimeFormat.PMDesignator;
					info.DateTimeFormat.DayNames = dateTimeFormat.DayNames;
					info.DateTimeFormat.MonthNames = dateTimeFormat.MonthNames;
					info.DateTimeFormat.LongDatePattern = dateTimeFormat.LongDatePattern;
					info.DateTimeFormat.YearMonthPattern = dateTimeFormat.YearMonthPattern;
					info.DateTimeFormat.ShortDatePattern = dateTimeFormat.ShortDatePattern;
					info.DateTimeFormat.AbbreviatedMonthGenitiveNames = dateTimeFormat.AbbreviatedMonthGenitiveNames;
					info.DateTimeFormat.MonthGenitiveNames = dateTimeFormat.MonthGenitiveNames;
				}
			}
			catch { }
			return info;
		}

		/// <summary>
		/// Looks up the calendar type in the static table and builds its calendar, or a
		/// GregorianCalendar when the type is missing. It then fits the stored culture to that
		/// calendar, runs CultureFinalFixups and stores the culture and its name.
		/// </summary>
		[Rider("Microsoft.SharePoint.Utilities.DateOptions.SetCalendarTypeFromName")]
		public void SetCalendarTypeFromName(SPCalendarType calendarType)
		{
			object calendarTypeInfo = null;
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this);
			if (calendarType == SPCalendarType.Hebrew)
			{
				// Runs before the table lookup, and only for Hebrew.
				invokeHelper.Invoke("initializeHebrewNumberDict");
			}
			var lookupTable = invokeHelper.StaticGetField("SPCalendarTypeLookupTable");
			var lookupTableHelper = new global::BlueRider.Sharepoint.InvokeHelper(lookupTable);
			// Reflection writes TryGetValue's out value back into slot 1, which is why it is read
			// from tryGetValueArgs[1] on success.
			var tryGetValueArgs = new object[] { calendarType, calendarTypeInfo };
			bool result = (bool)lookupTableHelper.InvokeByRef("TryGetValue", ref tryGetValueArgs);
			Calendar calendar;
			global::BlueRider.Sharepoint.InvokeHelper calendarTypeInfoHelper = null;
			if (result)
			{
				calendarTypeInfo = tryGetValueArgs[1];
				calendarTypeInfoHelper = new global::BlueRider.Sharepoint.InvokeHelper(calendarTypeInfo);
				// CreateCalendar is a property holding a Func<Calendar>, so the delegate is
				// fetched and then called.
				var func = (Func<Calendar>)calendarTypeInfoHelper.GetProperty("CreateCalendar");
				calendar = func();
				invokeHelper.SetField("m_CalendarType", calendarType);
			}
			else
			{
				// No table entry means a Gregorian calendar and a null calendarTypeInfo, which keeps
				// calendarTypeInfoHelper from being used further down.
				calendar = new GregorianCalendar();
				invokeHelper.SetField("m_CalendarType", calendarType);
			}
			var cultureInfo = (CultureInfo)invokeHelper.GetField("m_CultureInfo");
			if(cultureInfo.LCID == 1065)
			{
				// Changes reach the stored culture. For 1065, calendar types other than Hijri and
				// Gregorian leave its calendar unchanged.
				if (calendarType == SPCalendarType.Hijri)
				{
					// This changes the stored culture object itself. The thread culture is
					// replaced only when it has the same LCID, so other threads and cultures keep
					// their settings.
					global::BlueRider.Sharepoint.PersianCalendarHelper.FixPersianCulture(cultureInfo, true);
					if (Thread.CurrentThread.CurrentCulture.LCID == cultureInfo.LCID)
					{
						Thread.CurrentThread.CurrentCulture = cultureInfo;
					}
				}
				if (calendarType == SPCalendarType.Gregorian)
				{
					cultureInfo.DateTimeFormat.Calendar = new GregorianCalendar();
				}
			}
			else
			{
				var optionalCalendars = cultureInfo.OptionalCalendars;
				// The culture is kept if it already lists the new calendar as optional, or if the
				// table had no entry. Otherwise the type info builds a new culture, and the new
				// calendar is set on whichever culture results.
				cultureInfo = (optionalCalendars.Any((Calendar c) => c.Equals(calendar)) || calendarTypeInfo == null ? cultureInfo : ((CultureInfo)calendarTypeInfoHelper.Invoke("CreateCulture", new object[0])));
				cultureInfo.DateTimeFormat.Calendar = calendar;
			}
			// Runs after the calendar is set, because CultureFinalFixups chooses its branch by the
			// calendar type.
			cultureInfo = CultureFinalFixups(cultureInfo);
			invokeHelper.SetField("m_CultureInfo", cultureInfo);
			// m_Lang follows the culture name, which changes when CreateCulture supplied a
			// different culture.
			invokeHelper.SetField("m_Lang", cultureInfo.Name);
		}

		/// <summary>
		/// Derives m_CalendarType from the stored culture, which is the reverse of
		/// SetCalendarTypeFromName. m_Lang is not touched here.
		/// </summary>
		[Rider("Microsoft.SharePoint.Utilities.DateOptions.SetCalendarTypeFromCulture")]
		public void SetCalendarTypeFromCulture()
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this);
			var cultureInfo = (CultureInfo)invokeHelper.GetField("m_CultureInfo");
			if (cultureInfo.LCID == 1065)
			{
				// Runs before the calendar is read, so whatever calendar this sets is the one that
				// gets mapped below.
				global::BlueRider.Sharepoint.PersianCalendarHelper.FixPersianCulture(cultureInfo, true);

				if (Thread.CurrentThread.CurrentCulture.LCID == cultureInfo.LCID)
				{
					Thread.CurrentThread.CurrentCulture = cultureInfo;
				}

			}
			// This is the culture's default Calendar, not DateTimeFormat.Calendar.
			var type = cultureInfo.Calendar.GetType();
			SPCalendarType calendarType;
			if (type == typeof(GregorianCalendar))
			{
				calendarType = SPCalendarType.Gregorian;
			}
			else if (type == typeof(JapaneseCalendar))
			{
				calendarType = SPCalendarType.Japan;
			}
			else if (type == typeof(TaiwanCalendar))
			{
				calendarType = SPCalendarType.Taiwan;
			}
			else if (type == typeof(KoreanCalendar))
			{
				calendarType = SPCalendarType.Korea;
			}
			else if (type == typeof(HijriCalendar) || type == typeof(PersianCalendar))
			{
				// Persian has no SharePoint type of its own and is reported as Hijri, the type
				// that the other methods treat as Persian.
				calendarType = SPCalendarType.Hijri;
			}
			else if (type == typeof(HebrewCalendar))
			{
				calendarType = SPCalendarType.Hebrew;
			}
			else if (type == typeof(ThaiBuddhistCalendar))
			{
				calendarType = SPCalendarType.ThaiBuddhist;
			}
			else
			{
				// Any other calendar, for example UmAlQuraCalendar, is recorded as Gregorian.
				calendarType = SPCalendarType.Gregorian;
			}
			cultureInfo = CultureFinalFixups(cultureInfo);
			invokeHelper.SetField("m_CultureInfo", cultureInfo);
			invokeHelper.SetField("m_CalendarType", calendarType);
		}

		/// <summary>
		/// Sets m_SelectedDate from strDate, and it starts out as today. Each parse path replaces
		/// today only when the parse succeeds and SPIntlCal accepts the date for the current
		/// calendar and Hijri adjustment.
		/// </summary>
		[Rider("Microsoft.SharePoint.Utilities.DateOptions.ParseSelectedDate")]
		public void Microsoft_SharePoint_Utilities_DateOptions_ParseSelectedDate(string strDate)
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			DateOptions _this = (object)this as DateOptions;
			// Overrides the patterns before ParseShortDate reads m_ShortDatePattern, so fa-IR
			// input under Hijri is read as dd/MM/yyyy.
			if (_this.Lang == "fa-IR" && _this.CalendarType == SPCalendarType.Hijri)
			{
				invokeHelper.SetField("m_ShortDatePattern", "dd/MM/yyyy");
				invokeHelper.SetField("m_DowLongDatePattern", "dd MMM yyyy");
			}
			SimpleDate simpleDate = default(SimpleDate);
			var parseArgs = new object[]
				{
						strDate,
						simpleDate
				};
			// Marks argument 1 as by-ref so the reflected call can write the SimpleDate back into
			// parseArgs.
			var parameterModifiers = new ParameterModifier(2)
			{
				[1] = true
			};
			// A null strDate returns here, leaving today selected.
			invokeHelper.SetField("m_SelectedDate", invokeHelper.GetField("m_Today"));
			if (strDate == null)
			{
				return;
			}
			bool isIsoDate = (bool)invokeHelper.GetField("m_bIsoDate");
			if (isIsoDate)
			{
				bool parsed = (bool)invokeHelper.InvokeStaticByRef("ParseISO8601Date", ref parseArgs);
				simpleDate = (SimpleDate)parseArgs[1];
				if (parsed)
				{
					if ((SPCalendarType)invokeHelper.GetField("m_CalendarType") != SPCalendarType.Gregorian)
					{
						// An ISO date is Gregorian, so it goes through a Julian day number into
						// the current calendar before validation.
						int julianDay = SPIntlCal.LocalToJulianDay(SPCalendarType.Gregorian, ref simpleDate);
						SPIntlCal.JulianDayToLocal((SPCalendarType)invokeHelper.GetField("m_CalendarType"), julianDay, ref simpleDate, (int)invokeHelper.GetField("m_HijriAdjustment"), julianDay);
					}
					if (SPIntlCal.IsLocalDateValid((SPCalendarType)invokeHelper.GetField("m_CalendarType"), ref simpleDate, (int)invokeHelper.GetField("m_HijriAdjustment")))
					{
						invokeHelper.SetField("m_SelectedDate", simpleDate);
					}
				}
			}
			else if (_this.ParseShortDate(strDate, out simpleDate))
			{
				if (SPIntlCal.IsLocalDateValid((SPCalendarType)invokeHelper.GetField("m_CalendarType"), ref simpleDate, (int)invokeHelper.GetField("m_HijriAdjustment")))
				{
					invokeHelper.SetField("m_SelectedDate", simpleDate);
				}
			}
			else
			{
				bool parsed = (bool)invokeHelper.InvokeByRef("ParseDateWithDotNet", ref parseArgs, parameterModifiers);
				simpleDate = (SimpleDate)parseArgs[1];
				if (parsed && SPIntlCal.IsLocalDateValid((SPCalendarType)invokeHelper.GetField("m_CalendarType"), ref simpleDate, (int)invokeHelper.GetField("m_HijriAdjustment")))
				{
					invokeHelper.SetField("m_SelectedDate", simpleDate);
				}
			}
		}

		/// <summary>
		/// Parses with .NET DateTime.TryParse. Under Hijri it uses a fresh LCID 1065 culture whose
		/// calendar comes from SetPersianCalendar, and it takes year, month and day from
		/// PersianCalendar. It does not use m_CultureInfo. On failure it returns false with a
		/// default SimpleDate.
		/// </summary>
		public bool ParseDateWithDotNet(string inputDate, out SimpleDate selectedDate)
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			DateTime dateTime;
			if ((SPCalendarType)invokeHelper.GetField("m_CalendarType") == SPCalendarType.Hijri)
			{
				var cultureInfo = new CultureInfo(1065);
				cultureInfo = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(cultureInfo, new DateTimeFormatInfo());
				// NoCurrentDateDefault makes time-only input fall back to 1/1/0001 instead of
				// today's date. AssumeLocal treats input with no zone as local time.
				if (DateTime.TryParse(inputDate, cultureInfo.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeLocal, out dateTime))
				{
					var persianCalendar = new PersianCalendar();
					selectedDate = new SimpleDate(persianCalendar.GetYear(dateTime), persianCalendar.GetMonth(dateTime), persianCalendar.GetDayOfMonth(dateTime));
					return true;
				}
				selectedDate = default(SimpleDate);
				return false;
			}
			else
			{
				if (DateTime.TryParse(inputDate, ((CultureInfo)invokeHelper.GetField("m_CultureInfo")).DateTimeFormat, DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeLocal, out dateTime))
				{
					// The parts are read back in the culture's calendar, as on Hijri.
					var calendar = ((CultureInfo)invokeHelper.GetField("m_CultureInfo")).DateTimeFormat.Calendar;
					selectedDate = new SimpleDate(calendar.GetYear(dateTime), calendar.GetMonth(dateTime), calendar.GetDayOfMonth(dateTime));
					return true;
				}
				selectedDate = default(SimpleDate);
				return false;
			}
		}

		/// <summary>
		/// Delegates to DateOptions' private ParseDate with the current m_ShortDatePattern.
		/// Argument 2 is marked by-ref to receive the date, which is used only when ParseDate
		/// returns true.
		/// </summary>
		public bool Microsoft_SharePoint_Utilities_DateOptions_ParseShortDate(string inputDate, out SimpleDate selectedDate)
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			string text = invokeHelper.GetField("m_ShortDatePattern").ToString();
			var parameterModifiers = new ParameterModifier(3)
			{
				[2] = true
			};
			SimpleDate simpleDate = default(SimpleDate);
			var parseDateArgs = new object[]
			{
					inputDate,
					text,
					simpleDate
			};
			bool parsed = (bool)invokeHelper.InvokeByRef("ParseDate", ref parseDateArgs, parameterModifiers);
			selectedDate = (parsed ? ((SimpleDate)parseDateArgs[2]) : default(SimpleDate));
			return parsed;
		}

		/// <summary>
		/// Under Hijri, today is computed from DateTime.Today through a Julian day and
		/// MyHijriCalendarImp, with literal zeros passed as the last two arguments. Other calendars
		/// return the stored m_Today.
		/// </summary>
		public SimpleDate Microsoft_SharePoint_Utilities_DateOptions_get_Today()
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			if ((SPCalendarType)invokeHelper.GetField("m_CalendarType") != SPCalendarType.Hijri)
			{
				return (SimpleDate)invokeHelper.GetField("m_Today");
			}
			var result = default(SimpleDate);
			var today = DateTime.Today;
			var intlDate = new IntlDate(today.Year, today.Month, today.Day);
			int jday = intlDate.JDay;
			MyHijriCalendarImp.JulianDayToDate(jday, ref result, 0, 0);
			return result;
		}

		/// <summary>
		/// Returns the stored short day-abbreviation array as it is held in the field.
		/// </summary>
		public  string[] Microsoft_SharePoint_Utilities_DateOptions_GetShortDayAbbreviation()
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			return (string[])invokeHelper.GetField("m_ShortAbbrDayNames");
		}

		/// <summary>
		/// Returns the stored abbreviated day names field.
		/// </summary>
		public  string[] Microsoft_SharePoint_Utilities_DateOptions_GetDaysAbbreviation()
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			return (string[])invokeHelper.GetField("m_AbbrDayNames");
		}

		/// <summary>
		/// Returns the stored super-short day names field.
		/// </summary>
		public  string[] Microsoft_SharePoint_Utilities_DateOptions_GetDaysSuperShortAbbreviation()
		{
			var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(this, typeof(DateOptions));
			return (string[])invokeHelper.GetField("m_SuperShortAbbrDayNames");
		}

		/// <summary>
		/// DayMonth goes to SPUtility's static FormatMonthDayDate with the web's regional calendar
		/// type. Every other format goes to the web's Request object's FormatDateAsString with the
		/// web URL and the format as an int.
		/// </summary>
		public static string FormatDate(SPWeb web, DateTime date, SPDateFormat fmt, bool toWebLocalTime)
		{
			if (fmt == SPDateFormat.DayMonth)
			{
				var sPContext = SPContext.GetContext(web);
				var invokeHelper = new global::BlueRider.Sharepoint.InvokeHelper(null, typeof(SPUtility));
				return (string)invokeHelper.InvokeStatic("FormatMonthDayDate", new object[]
				{
						sPContext,
						date,
						sPContext.RegionalSettings.CalendarType,
						toWebLocalTime
				});
			}
			var webHelper = new global::BlueRider.Sharepoint.InvokeHelper(web);
			object request = webHelper.GetProperty("Request");
			var requestHelper = new global::BlueRider.Sharepoint.InvokeHelper(request);
			return (string)requestHelper.Invoke("FormatDateAsString", new object[]
			{
					web.Url,
					date,
					(int)fmt,
					toWebLocalTime
			});
		}
	}
}
