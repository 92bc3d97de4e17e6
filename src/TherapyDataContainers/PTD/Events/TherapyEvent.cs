using System;

namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// A respiratory event or alarm, with a value where the device records one.
    /// </summary>
    public class TherapyEvent : DeviceEvent
    {
        /// <summary>
        /// Initializes a new therapy event without a value.
        /// </summary>
        /// <param name="type">Kind of the event.</param>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        public TherapyEvent(TherapyEventType type, TimeSpan eventRelativeTime)
            : this(type, eventRelativeTime, 0)
        {
        }

        /// <summary>
        /// Initializes a new therapy event with a value.
        /// </summary>
        /// <param name="type">Kind of the event.</param>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        /// <param name="value">Value of the event.</param>
        public TherapyEvent(TherapyEventType type, TimeSpan eventRelativeTime, float value)
            : base(eventRelativeTime)
        {
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Gets the kind of the event.
        /// </summary>
        public TherapyEventType Type { get; private set; }

        /// <summary>
        /// Gets the value of the event (0 when the device records none).
        /// </summary>
        public float Value { get; private set; }
    }
}
