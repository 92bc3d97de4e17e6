using System;
using System.Collections.Generic;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;

namespace CalveLin.TherapyDataContainers.Base
{
    /// <summary>
    /// Keeps the latest value of each setting that a session's records report, so that a flush
    /// adds a settings change only for the settings whose value changed since the last flush.
    /// </summary>
    public class UniqueSettingsEventLogic
    {
        private readonly Dictionary<SettingsChangeEventType, float> latest = new Dictionary<SettingsChangeEventType, float>();
        private readonly Dictionary<SettingsChangeEventType, float> flushed = new Dictionary<SettingsChangeEventType, float>();

        /// <summary>
        /// Records the latest value of a setting.
        /// </summary>
        /// <param name="setting">The settings change that reports it.</param>
        public void AddSetting(SettingsChangeEvent setting)
        {
            latest[setting.Type] = setting.Setting;
        }

        /// <summary>
        /// Adds to the session, at the given time and without moving its clock, one settings change
        /// for each setting whose value changed since the last flush.
        /// </summary>
        /// <param name="session">The session to add the settings changes to.</param>
        /// <param name="eventTime">Time of the settings changes from the session's start.</param>
        public void AddSettingsToSession(TherapySession session, TimeSpan eventTime)
        {
            foreach (KeyValuePair<SettingsChangeEventType, float> setting in latest)
            {
                float flushedValue;
                if (!flushed.TryGetValue(setting.Key, out flushedValue) || flushedValue != setting.Value)
                {
                    session.AddWithoutAdjustingRelativeTime(new SettingsChangeEvent(setting.Key, eventTime, setting.Value));
                    flushed[setting.Key] = setting.Value;
                }
            }
        }
    }
}
