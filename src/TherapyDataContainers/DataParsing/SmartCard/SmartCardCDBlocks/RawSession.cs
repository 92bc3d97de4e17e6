using System;
using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// One session packet of a card data block log: its event code, time stamp, payload and checksum.
    /// A record of a packet's payload is held in a RawSession too.
    /// </summary>
    public class RawSession
    {
        /// <summary>
        /// Initializes a packet.
        /// </summary>
        /// <param name="eventCode">The packet's event code.</param>
        /// <param name="timeStamp">The packet's time stamp: seconds since 1970-01-01.</param>
        /// <param name="data">The packet's payload, unescaped.</param>
        /// <param name="checksum">The packet's checksum.</param>
        public RawSession(RawSessions.EventCodes eventCode, uint timeStamp, List<byte> data, byte checksum)
        {
            EventCode = eventCode;
            TimeStamp = timeStamp;
            Data = data;
            Checksum = checksum;
        }

        /// <summary>
        /// Gets the packet's event code.
        /// </summary>
        public RawSessions.EventCodes EventCode { get; private set; }

        /// <summary>
        /// Gets the packet's time stamp: seconds since 1970-01-01.
        /// </summary>
        public uint TimeStamp { get; private set; }

        /// <summary>
        /// Gets the packet's payload.
        /// </summary>
        public List<byte> Data { get; private set; }

        /// <summary>
        /// Gets the packet's checksum.
        /// </summary>
        public byte Checksum { get; private set; }

        /// <summary>
        /// Gets or sets why the packet was set aside, if it was.
        /// </summary>
        public SessionErrorStatus ErrorStatus { get; set; }

        /// <summary>
        /// Gets whether the payload is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return Data.Count == 0; }
        }

        /// <summary>
        /// Gets a byte of the payload.
        /// </summary>
        /// <param name="index">Index into the payload.</param>
        /// <returns>The byte.</returns>
        /// <exception cref="IndexOutOfRangeException">The payload holds no such byte.</exception>
        public byte this[int index]
        {
            get
            {
                if (index < 0 || index >= Data.Count)
                {
                    throw new IndexOutOfRangeException("Index " + index + " lies outside the session's " + Data.Count + " bytes.");
                }
                return Data[index];
            }
        }

        /// <summary>
        /// Reads a byte of the payload.
        /// </summary>
        /// <param name="index">Index into the payload.</param>
        /// <param name="value">The byte.</param>
        /// <returns>False when the payload holds no such byte.</returns>
        public bool getByte(int index, out byte value)
        {
            ulong read;
            bool found = getBytes(index, 1, out read);
            value = (byte)read;
            return found;
        }

        /// <summary>
        /// Reads a big-endian 2-byte number from the payload.
        /// </summary>
        /// <param name="index">Index of the number's first byte.</param>
        /// <param name="value">The number.</param>
        /// <returns>False when the payload holds too few bytes.</returns>
        public bool get2Byte(int index, out uint value)
        {
            ulong read;
            bool found = getBytes(index, 2, out read);
            value = (uint)read;
            return found;
        }

        /// <summary>
        /// Reads a big-endian 7-byte number from the payload.
        /// </summary>
        /// <param name="index">Index of the number's first byte.</param>
        /// <param name="value">The number.</param>
        /// <returns>False when the payload holds too few bytes.</returns>
        public bool get7Byte(int index, out ulong value)
        {
            return getBytes(index, 7, out value);
        }

        /// <summary>
        /// Reads an 8-byte record of the payload.
        /// </summary>
        /// <param name="index">Index of the record's first byte.</param>
        /// <param name="record">The record, as a session whose payload is the record's bytes.</param>
        /// <returns>False when the payload holds too few bytes.</returns>
        public bool get8Byte(int index, out RawSession record)
        {
            return getRecord(index, 8, out record);
        }

        /// <summary>
        /// Reads a 9-byte record of the payload.
        /// </summary>
        /// <param name="index">Index of the record's first byte.</param>
        /// <param name="record">The record, as a session whose payload is the record's bytes.</param>
        /// <returns>False when the payload holds too few bytes.</returns>
        public bool get9Byte(int index, out RawSession record)
        {
            return getRecord(index, 9, out record);
        }

        /// <summary>
        /// Reads a run of bits of the payload, which is taken as one bit stream, most significant bit first.
        /// </summary>
        /// <param name="byteIndex">Index of the byte where the stream starts.</param>
        /// <param name="bitOffset">Offset of the first bit from the top bit of that byte (0 = the top bit); may reach into later bytes.</param>
        /// <param name="bitCount">Number of bits to read (up to 32).</param>
        /// <returns>The bits, as a number whose lowest bit is the last bit read.</returns>
        public uint extractBits(int byteIndex, int bitOffset, int bitCount)
        {
            uint value = 0;
            for (int bit = bitOffset; bit < bitOffset + bitCount; bit++)
            {
                byte source = this[byteIndex + bit / 8];
                value = (value << 1) | (uint)((source >> (7 - bit % 8)) & 1);
            }
            return value;
        }

        private bool getBytes(int index, int count, out ulong value)
        {
            value = 0;
            if (index < 0 || index + count > Data.Count)
            {
                return false;
            }
            for (int i = index; i < index + count; i++)
            {
                value = (value << 8) + Data[i];
            }
            return true;
        }

        private bool getRecord(int index, int count, out RawSession record)
        {
            record = null;
            if (index < 0 || index + count > Data.Count)
            {
                return false;
            }
            record = new RawSession(EventCode, TimeStamp, Data.GetRange(index, count), Checksum);
            return true;
        }
    }
}
