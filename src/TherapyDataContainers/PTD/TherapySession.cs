using System;
using System.Collections.Generic;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace CalveLin.TherapyDataContainers.PTD
{
    /// <summary>
    /// One therapy session: its events, at times relative to its start, and its statistics.
    /// </summary>
    public class TherapySession
    {
        /// <summary>
        /// Initializes a new, empty session.
        /// </summary>
        /// <param name="sessionStartTime">When the session started.</param>
        public TherapySession(DateTime sessionStartTime)
        {
            SessionStartTime = sessionStartTime;
            EventLog = new List<DeviceEvent>();
            SessionStatistics = new List<SessionStatisticData>();
        }

        /// <summary>
        /// Gets when the session started.
        /// </summary>
        public DateTime SessionStartTime { get; private set; }

        /// <summary>
        /// Gets or sets how long the session lasted.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the session's therapy mode.
        /// </summary>
        public TherapyModes TherapyMode { get; set; }

        /// <summary>
        /// Gets or sets where the session's data came from.
        /// </summary>
        public DeviceDataSource DataSource { get; set; }

        /// <summary>
        /// Gets or sets how the session started.
        /// </summary>
        public SessionStartConditions StartCondition { get; set; }

        /// <summary>
        /// Gets or sets how the session stopped.
        /// </summary>
        public SessionStopConditions StopCondition { get; set; }

        /// <summary>
        /// Gets the session's events.
        /// </summary>
        public List<DeviceEvent> EventLog { get; private set; }

        /// <summary>
        /// Gets or sets the session's statistics.
        /// </summary>
        public List<SessionStatisticData> SessionStatistics { get; set; }

        /// <summary>
        /// Gets or sets the session clock: the time of the last event that moved it.
        /// </summary>
        public TimeSpan LastEventRelativeTime { get; set; }

        /// <summary>
        /// Gets the session's trend summary, or null when it has none.
        /// </summary>
        public TherapyDeviceSummary TherapyDeviceSummary
        {
            get
            {
                foreach (SessionStatisticData statistic in SessionStatistics)
                {
                    TherapyDeviceSummary summary = statistic as TherapyDeviceSummary;
                    if (summary != null)
                    {
                        return summary;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets whether the session's therapy mode delivers one pressure (a CPAP mode).
        /// </summary>
        public bool IsSessionCPaPMode
        {
            get
            {
                switch (TherapyMode)
                {
                    case TherapyModes.CPAP:
                    case TherapyModes.CPAPCFLEX:
                    case TherapyModes.AutoCPAP:
                    case TherapyModes.SmartAuto:
                    case TherapyModes.CFLEX:
                    case TherapyModes.AutoCFLEX:
                    case TherapyModes.CPAPautoCSLEEP:
                    case TherapyModes.APAP:
                    case TherapyModes.CPAP_PC:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets whether the session's therapy mode delivers an inspiratory and an expiratory pressure (a bi-level mode).
        /// </summary>
        public bool IsSessionBiLevelMode
        {
            get
            {
                switch (TherapyMode)
                {
                    case TherapyModes.BiLevel:
                    case TherapyModes.BiFlex:
                    case TherapyModes.BIPAP:
                    case TherapyModes.BiFLEX:
                    case TherapyModes.AutoBiPAP:
                    case TherapyModes.AutoBiFLEX:
                    case TherapyModes.BIPAP_STD:
                    case TherapyModes.BIPAP_ST:
                    case TherapyModes.BIPAP_STA:
                    case TherapyModes.BIPAP_AVAPS:
                    case TherapyModes.BIPAP_ASV:
                    case TherapyModes.CPAP_VPaP_S:
                    case TherapyModes.CPAP_VPaP_T:
                    case TherapyModes.AVAPS_AE:
                    case TherapyModes.ASV_AE:
                    case TherapyModes.VariableEpap:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Adds a statistic to the session.
        /// </summary>
        /// <param name="statistic">The statistic to add.</param>
        public void AddStatistics(SessionStatisticData statistic)
        {
            SessionStatistics.Add(statistic);
        }

        /// <summary>
        /// Logs an event and moves the session clock to its time.
        /// </summary>
        /// <param name="deviceEvent">The event to log.</param>
        public void AddEvent(DeviceEvent deviceEvent)
        {
            EventLog.Add(deviceEvent);
            LastEventRelativeTime = deviceEvent.EventRelativeTime;
        }

        /// <summary>
        /// Logs an event without moving the session clock.
        /// </summary>
        /// <param name="deviceEvent">The event to log.</param>
        public void AddWithoutAdjustingRelativeTime(DeviceEvent deviceEvent)
        {
            EventLog.Add(deviceEvent);
        }

        /// <summary>
        /// Moves the session clock on by the given number of minutes.
        /// </summary>
        /// <param name="minutes">Minutes to move the clock on.</param>
        public void AdjustLastEventTimeByMinutes(int minutes)
        {
            LastEventRelativeTime += TimeSpan.FromMinutes(minutes);
        }
    }
}
