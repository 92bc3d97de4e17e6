using System;

namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// A flow, leak or breathing value that the device measured.
    /// </summary>
    public class FlowEvent : DeviceEvent
    {
        /// <summary>
        /// Initializes a new event.
        /// </summary>
        /// <param name="type">Kind of the event.</param>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        /// <param name="value">flow, leak or breathing value.</param>
        public FlowEvent(FlowEventType type, TimeSpan eventRelativeTime, float value)
            : base(eventRelativeTime)
        {
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Gets the kind of the event.
        /// </summary>
        public FlowEventType Type { get; private set; }

        /// <summary>
        /// Gets the flow, leak or breathing value.
        /// </summary>
        public float Value { get; private set; }
    }
}
