/*
 * Formats a time span as whole days, hours and minutes; seconds are dropped, so 1.02:03:59 gives
 * "1 days, 2 hours, 3 minutes".
 */
using System;

namespace TrackIt.Utility.Common
{
    public static class DateUtility
    {
        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            return String.Format("{0} days, {1} hours, {2} minutes", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes);
        }
    }
}
