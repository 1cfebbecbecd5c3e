/*
 * Tracks one stretch of idle time, measured in seconds from a UTC start. A new segment starts open
 * at the current time. ContinueIdling stretches it to now, Close fixes its end, and ToData copies
 * the start, duration and closed flag (but not Id) for storage.
 */
using System;

using garlaria.engine.data.sessions;

namespace garlaria.engine.sessions
{
    public class IdleSegment
    {
        public IdleSegment()
        {
            Id = Guid.NewGuid();
            StartDateTime = DateTime.UtcNow;
            IsClosed = false;
            Duration = 0;
        }

        public Guid Id { get; set; }
        public DateTime StartDateTime { get; set; }
        public double Duration { get; set; }
        public bool IsClosed { get; set; }

        public void ContinueIdling()
        {
            Duration = new TimeSpan(DateTime.UtcNow.Ticks - StartDateTime.Ticks).TotalSeconds;
            IsClosed = false;
        }

        public void Close(long? endDateTimeTicks = null)
        {
            // Passing the session's end ticks lets an idle stretch stop exactly when play did. For
            // example, a start of 10:00:00 and an end of 10:02:30 give a Duration of 150.
            long endTicks = endDateTimeTicks == null ? DateTime.UtcNow.Ticks : endDateTimeTicks.Value;
            Duration = new TimeSpan(endTicks - StartDateTime.Ticks).TotalSeconds;
            IsClosed = true;
        }

        public IdleTimeData ToData()
        {
            return new IdleTimeData()
            {
                StartDateTime = StartDateTime,
                IsClosed = IsClosed,
                Duration = Duration
            };
        }
    }
}
