using System;

namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// A pressure that the device delivered or was set to.
    /// </summary>
    public class PressureChangeEvent : DeviceEvent
    {
        /// <summary>
        /// Initializes a new event.
        /// </summary>
        /// <param name="type">Kind of the event.</param>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        /// <param name="value">pressure, in cmH2O.</param>
        public PressureChangeEvent(PressureChangeEventType type, TimeSpan eventRelativeTime, float value)
            : base(eventRelativeTime)
        {
            Type = type;
            Pressure = value;
        }

        /// <summary>
        /// Gets or sets the kind of the event.
        /// </summary>
        public PressureChangeEventType Type { get; set; }

        /// <summary>
        /// Gets the pressure, in cmH2O.
        /// </summary>
        public float Pressure { get; private set; }
    }
}
