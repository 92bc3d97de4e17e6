using System;

namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// A change of the device's or the patient's state.
    /// </summary>
    public class StateChangeEvent : DeviceEvent
    {
        /// <summary>
        /// Initializes a new state change.
        /// </summary>
        /// <param name="type">Kind of the state change.</param>
        /// <param name="eventRelativeTime">Time of the event from the session's start.</param>
        public StateChangeEvent(StateChangeEventType type, TimeSpan eventRelativeTime)
            : base(eventRelativeTime)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the kind of the state change.
        /// </summary>
        public StateChangeEventType Type { get; private set; }
    }
}
