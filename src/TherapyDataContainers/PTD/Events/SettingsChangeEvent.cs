using System;

namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// A device setting's value from this time on.
    /// </summary>
    public class SettingsChangeEvent : DeviceEvent
    {
        /// <summary>
        /// Initializes a new event.
        /// </summary>
        /// <param name="type">Kind of the event.</param>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        /// <param name="value">new value of the setting.</param>
        public SettingsChangeEvent(SettingsChangeEventType type, TimeSpan eventRelativeTime, float value)
            : base(eventRelativeTime)
        {
            Type = type;
            Setting = value;
        }

        /// <summary>
        /// Gets the kind of the event.
        /// </summary>
        public SettingsChangeEventType Type { get; private set; }

        /// <summary>
        /// Gets the new value of the setting.
        /// </summary>
        public float Setting { get; private set; }
    }
}
