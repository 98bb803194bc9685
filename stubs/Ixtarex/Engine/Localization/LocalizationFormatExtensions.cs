// Stand-in for the Ixtarex engine's duration-format overload (engine library absent).
using System;

namespace Ixtarex.Engine
{
	public static class LocalizationFormatExtensions
	{
		public static string FormatDuration(this LocalizationComponent localization, TimeSpan duration, TimeFormat format)
		{
			if (format == TimeFormat.Round)
			{
				if (duration.TotalDays >= 1) duration = TimeSpan.FromDays(Math.Round(duration.TotalDays));
				else if (duration.TotalHours >= 1) duration = TimeSpan.FromHours(Math.Round(duration.TotalHours));
				else if (duration.TotalMinutes >= 1) duration = TimeSpan.FromMinutes(Math.Round(duration.TotalMinutes));
				return localization.FormatDuration(duration, 1);
			}
			return localization.FormatDuration(duration);
		}
	}
}
