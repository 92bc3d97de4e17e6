using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks;

namespace CalveLin.TherapyParsing.SmartCard.Tests
{
    /// <summary>
    /// Builds a type-0 card image as the README lays it out: CIB at 0, UIDB at 21, CPB at 141, CDCB at 163, CDB from 178.
    /// </summary>
    internal sealed class CardImage
    {
        public const int UidbStart = 21;
        public const int CpbStart = 141;
        public const int CdcbStart = 163;
        public const int CdbStart = 178;
        /// <summary>
        /// The image is CardEnd + 1 = 0x8000 bytes, so CardEnd is the last valid address and also
        /// the default end of the CDB.
        /// </summary>
        public const int CardEnd = 0x7FFF;

        /// <summary>
        /// Packet time stamps are whole seconds counted from this epoch.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// The evening that the tests' sessions start from.
        /// </summary>
        public static readonly DateTime Night = new DateTime(2024, 3, 1, 22, 0, 0);

        public readonly byte[] Data;

        /// <summary>
        /// A 32 KiB card with a CIB, a UIDB (serial "SN123", model "M500"), a CPB of type 0 and a CDCB whose copy 1 holds the head and tail.
        /// </summary>
        public CardImage(byte cdbVersion, int head, int tail, int cdbEnd = CardEnd)
        {
            Data = new byte[CardEnd + 1];
            // The blocks do not overlap and each checksum covers only its own block, so they can
            // be written in any order.
            WriteCib(cdbEnd);
            WriteUidb("PID42", "Ada", "Lovelace", "SN123", "M500", "note");
            WritePrescription(0, new byte[] { 0x00, 0x50, 2, 1, 3, 1 });
            WriteCdcb(cdbVersion, head, tail, true);
        }

        public static uint Seconds(DateTime time)
        {
            // Fractions of a second are dropped.
            return (uint)(time - Epoch).TotalSeconds;
        }

        public void WriteCib(int cdbEnd)
        {
            // These are start and inclusive end pairs, and each end is the block's checksum byte.
            // The UIDB spans 120 bytes, the CPB 22 and the CDCB 15.
            int[] addresses = { UidbStart, UidbStart + 119, CpbStart, CpbStart + 21, CdcbStart, CdcbStart + 14, CdbStart, cdbEnd };
            Data[0] = 0x52;
            Data[1] = 0x49;
            Data[2] = 0;
            Data[3] = 0;
            for (int i = 0; i < addresses.Length; i++)
            {
                // Eight big-endian addresses fill bytes 4 to 19.
                Put16(4 + 2 * i, addresses[i]);
            }
            // The checksum is the byte sum, modulo 256, of every byte before it.
            Data[20] = Sum(0, 20);
        }

        public void WriteUidb(string personalId, string first, string last, string serial, string model, string text)
        {
            // Clearing first leaves unused text bytes at zero. Each text must fit its field,
            // because PutText writes every character: personal ID 16 bytes, each name 25, serial
            // and model 10 each, text 32.
            Array.Clear(Data, UidbStart, 120);
            // Version 2 is the one that reads back as UserIDBlockV2.
            Data[UidbStart] = 2;
            PutText(UidbStart + 1, personalId);
            PutText(UidbStart + 17, first);
            PutText(UidbStart + 42, last);
            PutText(UidbStart + 67, serial);
            PutText(UidbStart + 77, model);
            PutText(UidbStart + 87, text);
            Data[UidbStart + 119] = Sum(UidbStart, 119);
        }

        public void WritePrescription(byte type, byte[] prescriptionData)
        {
            // Byte 0, the CPB version, stays 0 after the clear. prescriptionData may be at most 16
            // bytes, filling offsets 5 to 20.
            Array.Clear(Data, CpbStart, 22);
            Data[CpbStart + 1] = type;
            Data[CpbStart + 2] = 7;
            Data[CpbStart + 3] = 1;
            Data[CpbStart + 4] = 1;
            Array.Copy(prescriptionData, 0, Data, CpbStart + 5, prescriptionData.Length);
            Data[CpbStart + 21] = Sum(CpbStart, 21);
        }

        /// <summary>
        /// Writes the CDCB; when copy 1 is not valid its checksum is spoiled and copy 2 holds the head and tail.
        /// </summary>
        public void WriteCdcb(byte cdbVersion, int head, int tail, bool copyOneValid)
        {
            // Bytes 1 and 2 both hold the CDB version, which the tests expect to give matching
            // version checksums.
            Data[CdcbStart] = 0;
            Data[CdcbStart + 1] = cdbVersion;
            Data[CdcbStart + 2] = cdbVersion;
            // Two 6-byte copies at offsets 3 and 9 end at offset 14, the CDCB's last byte.
            WriteControlCopy(CdcbStart + 3, head, tail);
            WriteControlCopy(CdcbStart + 9, head, tail);
            if (!copyOneValid)
            {
                // Rewriting copy 1's head after its checksum spoils it only if the old head bytes
                // did not already sum to 0x12 + 0x34 = 0x46. A head of 0x1234 would leave copy 1
                // valid.
                Put16(CdcbStart + 4, 0x1234);
            }
        }

        /// <summary>
        /// Writes a valid flag, a head, a tail and their checksum (a 6-byte control copy).
        /// </summary>
        public void WriteControlCopy(int at, int head, int tail)
        {
            Data[at] = 1;
            Put16(at + 1, head);
            Put16(at + 3, tail);
            Data[at + 5] = Sum(at, 5);
        }

        /// <summary>
        /// Writes both copies (at and at + 6) of a detail block's control block.
        /// </summary>
        public void WriteControlCopies(int at, int head, int tailOrCount)
        {
            WriteControlCopy(at, head, tailOrCount);
            WriteControlCopy(at + 6, head, tailOrCount);
        }

        /// <summary>
        /// Writes a log from the given start and points both copies of its control block (at control) at it; head and tail count from the CDB start.
        /// </summary>
        public void WriteLog(int control, int start, byte[] log)
        {
            Write(start, log);
            // The CDCB takes absolute addresses, but a detail block's head and tail are offsets
            // from CdbStart. This write does not wrap.
            WriteControlCopies(control, start - CdbStart, start + log.Length - CdbStart);
        }

        public static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// A session packet as it is written on the card: FE, code, time stamp, payload, checksum, with each FE inside doubled.
        /// </summary>
        public static byte[] Packet(byte eventCode, uint timeStamp, params byte[] payload)
        {
            // The time stamp is written big-endian.
            List<byte> body = new List<byte> { eventCode, (byte)(timeStamp >> 24), (byte)(timeStamp >> 16), (byte)(timeStamp >> 8), (byte)timeStamp };
            body.AddRange(payload);
            // Starting at 0xFE counts the leading marker. Code 1 at time 0 with no payload gives
            // FE 01 00 00 00 00 FF.
            byte checksum = 0xFE;
            List<byte> written = new List<byte> { 0xFE };
            foreach (byte value in body)
            {
                Escape(written, value, ref checksum);
            }
            byte unused = 0;
            // The checksum byte is doubled too if it is FE, but it is not summed.
            Escape(written, checksum, ref unused);
            return written.ToArray();
        }

        /// <summary>
        /// Writes bytes from the given address, wrapping from hi back to lo.
        /// </summary>
        public int Write(int at, byte[] bytes, int lo = 0, int hi = CardEnd)
        {
            foreach (byte value in bytes)
            {
                Data[at] = value;
                // After writing at hi, the next byte goes to lo. The return value is the address
                // after the last byte written, which is lo when that byte lands on hi.
                at = at == hi ? lo : at + 1;
            }
            return at;
        }

        public void Put16(int at, int value)
        {
            // Big-endian. Only the low 16 bits of value are kept.
            Data[at] = (byte)(value >> 8);
            Data[at + 1] = (byte)value;
        }

        public byte Sum(int from, int count)
        {
            byte sum = 0;
            // The byte sum wraps modulo 256.
            for (int i = from; i < from + count; i++)
            {
                sum += Data[i];
            }
            return sum;
        }

        /// <summary>
        /// Packs (bit count, value) pairs into one bit stream, most significant bit first.
        /// </summary>
        public static byte[] Bits(params int[] widthsAndValues)
        {
            List<byte> bytes = new List<byte>();
            int bit = 0;
            // Unfilled bits of the last byte stay 0, and value bits above the width are dropped.
            // Bits(3, 5, 6, 1) gives A0 80.
            for (int i = 0; i < widthsAndValues.Length; i += 2)
            {
                for (int k = widthsAndValues[i] - 1; k >= 0; k--, bit++)
                {
                    if (bit % 8 == 0)
                    {
                        bytes.Add(0);
                    }
                    if (((widthsAndValues[i + 1] >> k) & 1) == 1)
                    {
                        bytes[bytes.Count - 1] |= (byte)(0x80 >> (bit % 8));
                    }
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// A session's events as Type@seconds[=value][~duration], each setting prefixed with "set ", separated by spaces.
        /// </summary>
        public static string Events(TherapySession session)
        {
            return string.Join(" ", session.EventLog.Select(Describe));
        }

        /// <summary>
        /// A value as the tests write it: a float with at most three decimals, anything else in the invariant culture.
        /// </summary>
        public static string Text(object value)
        {
            return value is float f ? f.ToString("0.###", CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public SmartCardTypeZero Read()
        {
            // Throws InvalidCastException if the factory yields any other card type.
            return (SmartCardTypeZero)SmartCardFactory.Create(Data);
        }

        public PatientTherapyDeviceData Convert()
        {
            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData();
            new SmartCardFactory().Convert(ptd, Read());
            return ptd;
        }

        private static string Describe(DeviceEvent e)
        {
            string at = "@" + Text(e.EventRelativeTime.TotalSeconds);
            // Arms are tried in order, so an event that matches several takes the first.
            string text = e switch
            {
                SettingsChangeEvent setting => "set " + setting.Type + at + "=" + Text(setting.Setting),
                PressureChangeEvent pressure => pressure.Type + at + "=" + Text(pressure.Pressure),
                FlowEvent flow => flow.Type + at + "=" + Text(flow.Value),
                TherapyEvent therapy => therapy.Type + at + (therapy.Value != 0 ? "=" + Text(therapy.Value) : ""),
                StateChangeEvent state => state.Type + at,
                _ => e.GetType().Name + at
            };
            return e.Duration > TimeSpan.Zero ? text + "~" + Text(e.Duration.TotalSeconds) : text;
        }

        private static void Escape(List<byte> written, byte value, ref byte checksum)
        {
            written.Add(value);
            checksum += value;
            if (value == 0xFE)
            {
                // Both copies of a doubled FE count toward the checksum.
                written.Add(value);
                checksum += value;
            }
        }

        private void PutText(int at, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                // Only the low 8 bits of each character are kept.
                Data[at + i] = (byte)text[i];
            }
        }
    }
}
