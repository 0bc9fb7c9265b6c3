/*
 * Bit flags naming calendar locations in a culture; foptAll sets all three, value 14.
 */
using System;

namespace FixPersianLocale
{
	[Flags]
	public enum FixCultureOptions : int
	{
		foptCalendarInCulture = 2,
		foptCalendarInDateFormatInfo = 4,
		foptOptionalCalendars = 8,
		foptAll = foptCalendarInCulture | foptCalendarInDateFormatInfo | foptOptionalCalendars,
	}
}
