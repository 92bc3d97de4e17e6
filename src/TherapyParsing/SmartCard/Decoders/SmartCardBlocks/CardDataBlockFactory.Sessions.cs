using System.Collections;
using System.Collections.Generic;
using CalveLin.TherapyDataContainers.DataParsing.Common;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    public partial class CardDataBlockFactory
    {
        // event code (1) + time stamp (4) + checksum (1)
        private const int MinimumPacketLength = 6;

        /// <summary>
        /// Reads the next session packet of a log: 0xFE, event code, 4-byte big-endian time stamp, payload, checksum,
        /// with every 0xFE inside the packet written twice. The packet ends where the next lone 0xFE starts or the log ends.
        /// </summary>
        /// <param name="qEnumerator">The log.</param>
        /// <param name="eventCode">The packet's event code (Unknown when it has none).</param>
        /// <param name="session">Set to the packet.</param>
        /// <param name="augmentVersionDetected">Set to true when the packet is whole and its checksum holds, else false.</param>
        /// <returns>False when the log holds no further packet.</returns>
        private static bool ParseSession(OneTimeCircularQEnumerator qEnumerator, out RawSessions.EventCodes eventCode, ref RawSession session, ref bool augmentVersionDetected)
        {
            eventCode = RawSessions.EventCodes.Unknown;
            if (!FindValidStartSession(qEnumerator))
            {
                return false;
            }

            ArrayList possibleSession = new ArrayList();
            // Steps off the start marker, so the collected bytes begin with the event code and the
            // marker itself is left out.
            qEnumerator.MoveNext();
            FindValidEndSession(qEnumerator, possibleSession);

            List<byte> packet = new List<byte>();
            foreach (object value in possibleSession)
            {
                packet.Add((byte)value);
            }
            eventCode = (RawSessions.EventCodes)packet[0];

            // Under 6 bytes there is no room for event code, time stamp and checksum, so the
            // packet is kept but marked invalid.
            augmentVersionDetected = packet.Count >= MinimumPacketLength && ValidateSessionChecksum(possibleSession);
            if (!augmentVersionDetected)
            {
                session = new RawSession(eventCode, 0, packet.GetRange(1, packet.Count - 1), 0);
                return true;
            }

            // Big-endian: bytes 00 01 02 03 give 0x00010203, that is 66051.
            uint timeStamp = ((uint)packet[1] << 24) + ((uint)packet[2] << 16) + ((uint)packet[3] << 8) + packet[4];
            // The payload skips event code and time stamp and drops the checksum: a 10-byte packet
            // gives payload bytes 5 to 8 and checksum byte 9.
            session = new RawSession(eventCode, timeStamp, packet.GetRange(5, packet.Count - MinimumPacketLength), packet[packet.Count - 1]);
            return true;
        }
    }
}
