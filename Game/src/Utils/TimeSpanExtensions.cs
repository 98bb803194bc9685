/*
 * Truncates a TimeSpan to whole seconds toward zero, so 1.75 s becomes 1 s.
 */
using System;

namespace Game.Utils
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan FloorToSeconds(this TimeSpan timeSpan)
        {
            return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}
