using System.Collections;
using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// The session packets of one event code, in the order they were read.
    /// </summary>
    public class RawSessions : IEnumerable<RawSession>
    {
        private readonly List<RawSession> sessions = new List<RawSession>();

        /// <summary>
        /// The event codes of session packets: the byte that follows a packet's start byte.
        /// </summary>
        public enum EventCodes : byte
        {
            /// <summary>Not known; also the list of packets that were set aside.</summary>
            Unknown = 0x00,

            /// <summary>A simple-compliance therapy session.</summary>
            TherapySession = 0x01,

            /// <summary>A questionnaire of a simple-compliance or sleep device card.</summary>
            TherapyQuestionsAnwsers = 0x02,

            /// <summary>A SmartAuto CPAP profile session.</summary>
            CpapProfile = 0x03,

            /// <summary>A SmartAuto CPAP trend session.</summary>
            CpapTrend = 0x04,

            /// <summary>A SleepXPaP profile session (CDB version 7).</summary>
            SleepXpap = 0x05,

            /// <summary>A SleepXPaP trend session (CDB version 7).</summary>
            XPapDay = 0x06,

            /// <summary>A SleepXPaP profile session (CDB version 8).</summary>
            SleepAuto = 0x07,

            /// <summary>A SleepXPaP trend session (CDB version 8).</summary>
            SleepAutoDay = 0x08,

            /// <summary>A SleepXPaP profile session (CDB version 13).</summary>
            SleepXpap3 = 0x09,

            /// <summary>A SleepXPaP trend session (CDB version 13).</summary>
            XPap3Day = 0x0A,

            /// <summary>A ventilator profile session (CDB versions 6, 10 and 12).</summary>
            Profile = 0x0B,

            /// <summary>A ventilator trend session (CDB versions 6 and 10).</summary>
            LongtermTrend = 0x0C,

            /// <summary>A ventilator questionnaire (CDB versions 6 and 10).</summary>
            FunctionalOutcomesOfSleepQuestionnaire = 0x0D,

            /// <summary>A ventilator trend session (CDB version 12).</summary>
            Trend = 0x0E,

            /// <summary>A ventilator questionnaire (CDB version 12).</summary>
            Fosq = 0x0F,

            /// <summary>A ventilator profile session (CDB version 14).</summary>
            SixteenthAAEventCodeVentilator3 = 0x10,

            /// <summary>A ventilator trend session (CDB version 14).</summary>
            SeventeenthAAEventCodeVentilator3 = 0x11,

            /// <summary>A ventilator questionnaire (CDB version 14).</summary>
            ThresholdCodeVentilator3 = 0x12
        }

        /// <summary>
        /// Initializes an empty list for packets of the given event code.
        /// </summary>
        /// <param name="type">The event code of the packets.</param>
        public RawSessions(EventCodes type)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the event code of the packets.
        /// </summary>
        public EventCodes Type { get; private set; }

        /// <summary>
        /// Gets the number of packets.
        /// </summary>
        public int Count
        {
            get { return sessions.Count; }
        }

        /// <summary>
        /// Adds a packet.
        /// </summary>
        /// <param name="session">The packet to add.</param>
        public void AddSession(RawSession session)
        {
            sessions.Add(session);
        }

        /// <summary>
        /// Removes a packet.
        /// </summary>
        /// <param name="session">The packet to remove.</param>
        public void RemoveSession(RawSession session)
        {
            sessions.Remove(session);
        }

        /// <summary>
        /// Enumerates the packets in the order they were added.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<RawSession> GetEnumerator()
        {
            return sessions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
