/*
 * Turns a TimeSpan into short text such as "1 h 5 m 3 s", leaving out zero minutes and zero
 * seconds. A duration under one second yields an empty string.
 */
using System;
using System.Text;

namespace garlaria.engine
{
    public static class Extensions
    {
        public static string ToReadableTime(this TimeSpan duration)
        {
            StringBuilder builder = new StringBuilder();

            // TotalHours is used, so whole days fold into the hour count: 26 hours prints as "26
            // h".
            if (duration.TotalHours >= 1)
                builder.AppendFormat("{0} h", (int)duration.TotalHours);

            if (duration.Minutes > 0)
                builder.AppendFormat(" {0} m", duration.Minutes);

            if (duration.Seconds > 0)
                builder.AppendFormat(" {0} s", duration.Seconds);

            return builder.ToString();
        }
    }
}
