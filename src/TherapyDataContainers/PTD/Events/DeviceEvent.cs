using System;

namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// An event of a therapy session, at a time relative to the session's start.
    /// </summary>
    public abstract class DeviceEvent
    {
        /// <summary>
        /// Initializes a new event at the given time.
        /// </summary>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        protected DeviceEvent(TimeSpan eventRelativeTime)
        {
            EventRelativeTime = eventRelativeTime;
        }

        /// <summary>
        /// Gets or sets the time of the event from the session's start.
        /// </summary>
        public TimeSpan EventRelativeTime { get; set; }

        /// <summary>
        /// Gets or sets how long the event lasts.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gives the time that lies the given number of seconds after (or, when negative, before) the last event's time.
        /// </summary>
        /// <param name="lastEventRelativeTime">The session's last event time.</param>
        /// <param name="seconds">Seconds to add.</param>
        /// <returns>The new relative time.</returns>
        public static TimeSpan CalcRelativeTime(TimeSpan lastEventRelativeTime, int seconds)
        {
            return lastEventRelativeTime + TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Gives the time that lies the given number of seconds after the last event's time.
        /// </summary>
        /// <param name="lastEventRelativeTime">The session's last event time.</param>
        /// <param name="seconds">Seconds to add.</param>
        /// <returns>The new relative time.</returns>
        public static TimeSpan CalcRelativeTime(TimeSpan lastEventRelativeTime, uint seconds)
        {
            return lastEventRelativeTime + TimeSpan.FromSeconds(seconds);
        }
    }
}
