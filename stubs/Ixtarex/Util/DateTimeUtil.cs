// Stand-in for the Ixtarex date helpers (engine library absent).
using System;
using System.Globalization;

namespace Ixtarex.Util
{
	public static class DateTimeUtil
	{
		public static DateTime FromISO8601(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}
	}
}
