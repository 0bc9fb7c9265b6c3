// Part of the SharePoint stand-in: the date options of a date picker, in the culture and calendar
// type of a web.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Utilities
{
    public class DateOptions
    {
        private class CalendarTypeInfo
        {
            public Func<Calendar> CreateCalendar { get; set; }
            public string CultureName;

            public CultureInfo CreateCulture()
            {
                return new CultureInfo(CultureName, false);
            }
        }

        private static readonly Dictionary<SPCalendarType, CalendarTypeInfo> SPCalendarTypeLookupTable = new Dictionary<SPCalendarType, CalendarTypeInfo>
        {
            { SPCalendarType.Japan, new CalendarTypeInfo { CreateCalendar = () => new JapaneseCalendar(), CultureName = "ja-JP" } },
            { SPCalendarType.Taiwan, new CalendarTypeInfo { CreateCalendar = () => new TaiwanCalendar(), CultureName = "zh-TW" } },
            { SPCalendarType.Korea, new CalendarTypeInfo { CreateCalendar = () => new KoreanCalendar(), CultureName = "ko-KR" } },
            { SPCalendarType.Hijri, new CalendarTypeInfo { CreateCalendar = () => new HijriCalendar(), CultureName = "ar-SA" } },
            { SPCalendarType.Thai, new CalendarTypeInfo { CreateCalendar = () => new ThaiBuddhistCalendar(), CultureName = "th-TH" } },
            { SPCalendarType.Hebrew, new CalendarTypeInfo { CreateCalendar = () => new HebrewCalendar(), CultureName = "he-IL" } },
        };

        private SPCalendarType m_CalendarType;
        private CultureInfo m_CultureInfo;
        private string m_Lang;
        private string m_ShortDatePattern;
        private string m_DowLongDatePattern;
        private SimpleDate m_SelectedDate;
        private SimpleDate m_Today;
        private bool m_bIsoDate;
        private int m_HijriAdjustment;
        private Dictionary<char, int> m_HebrewNumberDict;

        public DateOptions(string lang, SPCalendarType calendarType, bool isoDate = false, int hijriAdjustment = 0)
        {
            m_Lang = lang;
            m_CultureInfo = new CultureInfo(lang, false);
            m_ShortDatePattern = m_CultureInfo.DateTimeFormat.ShortDatePattern;
            m_DowLongDatePattern = m_CultureInfo.DateTimeFormat.LongDatePattern;
            m_bIsoDate = isoDate;
            m_HijriAdjustment = hijriAdjustment;
            SetCalendarTypeFromName(calendarType);
            int jDay = new IntlDate(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day).JDay;
            SPIntlCal.JulianDayToLocal(m_CalendarType, jDay, ref m_Today, m_HijriAdjustment, jDay);
        }

        public string Lang
        {
            get { return m_Lang; }
        }

        public SPCalendarType CalendarType
        {
            get { return m_CalendarType; }
        }

        public CultureInfo Culture
        {
            get { return m_CultureInfo; }
        }

        public SimpleDate Today
        {
            get { return m_Today; }
        }

        public SimpleDate SelectedDate
        {
            get { return m_SelectedDate; }
        }

        /// <summary>
        /// The numeric values of the Hebrew letters, for Hebrew calendar numbers.
        /// </summary>
        private void initializeHebrewNumberDict()
        {
            m_HebrewNumberDict = new Dictionary<char, int>();
            string letters = "אבגדהוזחטיכלמנסעפצקרשת";
            for (int i = 0; i < letters.Length; i++)
                m_HebrewNumberDict[letters[i]] = (i < 9 ? 1 : i < 18 ? 10 : 100) * (i < 18 ? i % 9 + 1 : i - 17);
        }

        /// <summary>
        /// Sets the calendar type, and a culture that supports its calendar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCalendarTypeFromName(SPCalendarType calendarType)
        {
            if (calendarType == SPCalendarType.Hebrew)
                initializeHebrewNumberDict();
            CalendarTypeInfo info;
            Calendar calendar = SPCalendarTypeLookupTable.TryGetValue(calendarType, out info) ? info.CreateCalendar() : new GregorianCalendar();
            m_CalendarType = calendarType;
            if (info != null && !m_CultureInfo.OptionalCalendars.Any(c => c.GetType() == calendar.GetType()))
                m_CultureInfo = info.CreateCulture();
            if (m_CultureInfo.OptionalCalendars.Any(c => c.GetType() == calendar.GetType()))
                m_CultureInfo.DateTimeFormat.Calendar = calendar;
            m_Lang = m_CultureInfo.Name;
        }

        /// <summary>
        /// Takes the calendar type from the culture's calendar; unknown calendars are Gregorian.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCalendarTypeFromCulture()
        {
            Type calendar = m_CultureInfo.Calendar.GetType();
            m_CalendarType = SPCalendarTypeLookupTable.Where(entry => entry.Value.CreateCalendar().GetType() == calendar)
                .Select(entry => entry.Key).DefaultIfEmpty(SPCalendarType.Gregorian).First();
        }

        /// <summary>
        /// Selects the date that the text gives in the local calendar; text that does not give a
        /// valid date leaves today selected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ParseSelectedDate(string strDate)
        {
            m_SelectedDate = m_Today;
            SimpleDate date;
            if (strDate == null)
                return;
            if (m_bIsoDate)
            {
                if (!ParseISO8601Date(strDate, out date))
                    return;
                int jDay = SPIntlCal.LocalToJulianDay(SPCalendarType.Gregorian, ref date);
                SPIntlCal.JulianDayToLocal(m_CalendarType, jDay, ref date, m_HijriAdjustment, jDay);
            }
            else if (!ParseShortDate(strDate, out date) && !ParseDateWithDotNet(strDate, out date))
                return;
            if (SPIntlCal.IsLocalDateValid(m_CalendarType, ref date, m_HijriAdjustment))
                m_SelectedDate = date;
        }

        private static bool ParseISO8601Date(string strDate, out SimpleDate date)
        {
            DateTime value;
            bool parsed = DateTime.TryParseExact(strDate, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
            date = parsed ? new SimpleDate(value.Year, value.Month, value.Day) : default(SimpleDate);
            return parsed;
        }

        public bool ParseShortDate(string inputDate, out SimpleDate selectedDate)
        {
            return ParseDate(inputDate, m_ShortDatePattern, out selectedDate);
        }

        /// <summary>
        /// Reads three numbers in the order of the day, month and year fields of the pattern.
        /// </summary>
        private bool ParseDate(string inputDate, string pattern, out SimpleDate selectedDate)
        {
            selectedDate = default(SimpleDate);
            string[] numbers = Regex.Matches(inputDate, @"\d+").Cast<Match>().Select(m => m.Value).ToArray();
            string order = new string(pattern.Where(c => c == 'd' || c == 'M' || c == 'y').Distinct().ToArray());
            if (numbers.Length != 3 || order.Length != 3 || Regex.Replace(inputDate, @"\d+", "").Trim().Any(char.IsLetterOrDigit))
                return false;
            selectedDate = new SimpleDate(int.Parse(numbers[order.IndexOf('y')]), int.Parse(numbers[order.IndexOf('M')]), int.Parse(numbers[order.IndexOf('d')]));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ParseDateWithDotNet(string inputDate, out SimpleDate selectedDate)
        {
            DateTime value;
            bool parsed = DateTime.TryParse(inputDate, m_CultureInfo.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeLocal, out value);
            selectedDate = parsed ? new SimpleDate(value.Year, value.Month, value.Day) : default(SimpleDate);
            return parsed;
        }
    }
}
