using System;
using System.Collections.Generic;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace CalveLin.TherapyParsing.Common.Decoders
{
    /// <summary>
    /// Turns the sessions that the device factories parse into the sessions of patient therapy data.
    /// </summary>
    public static class TherapyDeviceDataFactory
    {
        /// <summary>
        /// Sets how long each pressure and flow event of a session lasts. With an interval above 0 each
        /// event lasts that interval, as the device records one sample per interval; with 0 it lasts until
        /// the next event of the same type, and the last one until the session's end.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pressureSeconds">Seconds between pressure samples, or 0.</param>
        /// <param name="flowSeconds">Seconds between flow samples, or 0.</param>
        /// <returns>The session, with its durations set.</returns>
        public static TherapySession EpisodicToDurationBasedSession(TherapySession session, int pressureSeconds, int flowSeconds)
        {
            Dictionary<PressureChangeEventType, DeviceEvent> lastPressures = new Dictionary<PressureChangeEventType, DeviceEvent>();
            Dictionary<FlowEventType, DeviceEvent> lastFlows = new Dictionary<FlowEventType, DeviceEvent>();
            foreach (DeviceEvent deviceEvent in session.EventLog)
            {
                PressureChangeEvent pressureChange = deviceEvent as PressureChangeEvent;
                FlowEvent flow = deviceEvent as FlowEvent;
                if (pressureChange != null)
                {
                    SetDuration(pressureChange, pressureChange.Type, pressureSeconds, lastPressures);
                }
                else if (flow != null)
                {
                    SetDuration(flow, flow.Type, flowSeconds, lastFlows);
                }
            }
            foreach (DeviceEvent last in lastPressures.Values)
            {
                last.Duration = UntilEnd(session, last);
            }
            foreach (DeviceEvent last in lastFlows.Values)
            {
                last.Duration = UntilEnd(session, last);
            }
            return session;
        }

        /// <summary>
        /// Gives each session that has no trend summary a summary of its therapy mode.
        /// </summary>
        /// <param name="sessions">The sessions.</param>
        public static void GenerateClassicTrendSummaries(TherapySessions sessions)
        {
            foreach (TherapySession session in sessions)
            {
                if (session.TherapyDeviceSummary == null)
                {
                    session.AddStatistics(new TherapyDeviceSummary(session.TherapyMode));
                }
            }
        }

        /// <summary>
        /// Sets the average minute ventilation (L/min) of each ventilator trend summary: the average exhaled
        /// tidal volume (ml) times the average breath rate (per minute), over 1000.
        /// </summary>
        /// <param name="sessions">The sessions.</param>
        public static void GenerateMinuteVentForVentilator(TherapySessions sessions)
        {
            foreach (TherapySession session in sessions)
            {
                foreach (SessionStatisticData statistic in session.SessionStatistics)
                {
                    VentilatorTrendSummary summary = statistic as VentilatorTrendSummary;
                    if (summary != null)
                    {
                        summary.AverageMinuteVent = summary.AvgExhaledTidal * summary.AvgBreathRate / 1000f;
                    }
                }
            }
        }

        private static void SetDuration<TType>(DeviceEvent deviceEvent, TType type, int intervalSeconds, Dictionary<TType, DeviceEvent> lastOfType)
        {
            if (intervalSeconds > 0)
            {
                deviceEvent.Duration = TimeSpan.FromSeconds(intervalSeconds);
                return;
            }
            DeviceEvent previous;
            if (lastOfType.TryGetValue(type, out previous))
            {
                previous.Duration = deviceEvent.EventRelativeTime - previous.EventRelativeTime;
            }
            lastOfType[type] = deviceEvent;
        }

        private static TimeSpan UntilEnd(TherapySession session, DeviceEvent last)
        {
            TimeSpan untilEnd = session.Duration - last.EventRelativeTime;
            return untilEnd > TimeSpan.Zero ? untilEnd : TimeSpan.Zero;
        }
    }
}
