using System.Collections;

namespace CalveLin.TherapyDataContainers.DataParsing.Common
{
    /// <summary>
    /// Reads each byte of a circular queue once. It starts on the queue's first byte: Current is
    /// that byte before any MoveNext, and MoveNext steps to the next byte, returning false past the last.
    /// </summary>
    public class OneTimeCircularQEnumerator : IEnumerator
    {
        private readonly byte[] data;
        private readonly uint loBoundary;
        private readonly uint hiBoundary;
        private readonly int head;
        private readonly int count;
        private int position;

        /// <summary>
        /// Initializes a new enumerator on the queue's first byte.
        /// </summary>
        /// <param name="data">The card image.</param>
        /// <param name="loBoundary">The region's first address.</param>
        /// <param name="hiBoundary">The region's last address.</param>
        /// <param name="head">Address of the queue's first byte.</param>
        /// <param name="count">Number of bytes in the queue.</param>
        public OneTimeCircularQEnumerator(byte[] data, uint loBoundary, uint hiBoundary, int head, int count)
        {
            this.data = data;
            this.loBoundary = loBoundary;
            this.hiBoundary = hiBoundary;
            this.head = head;
            this.count = count;
        }

        /// <summary>
        /// Gets the byte at the current position, boxed.
        /// </summary>
        public object Current
        {
            get { return ByteAt(position); }
        }

        /// <summary>
        /// Gets whether the current position still holds a byte.
        /// </summary>
        public bool AnythingLeft
        {
            get { return position < count; }
        }

        /// <summary>
        /// Gets the number of bytes from the current position to the end, the current one included.
        /// </summary>
        public int HowManyBytesRemain
        {
            get { return count - position; }
        }

        /// <summary>
        /// Steps to the next byte.
        /// </summary>
        /// <returns>False when there is no next byte.</returns>
        public bool MoveNext()
        {
            if (position < count)
            {
                position++;
            }
            return position < count;
        }

        /// <summary>
        /// Reads the next byte without stepping to it.
        /// </summary>
        /// <param name="valid">Set to false when there is no next byte.</param>
        /// <returns>The next byte, or 0 when there is none.</returns>
        public byte Peek(ref bool valid)
        {
            valid = position + 1 < count;
            return valid ? ByteAt(position + 1) : (byte)0;
        }

        /// <summary>
        /// Steps back to the byte before the current one.
        /// </summary>
        public void ReWind()
        {
            if (position > 0)
            {
                position--;
            }
        }

        /// <summary>
        /// Goes back to the queue's first byte.
        /// </summary>
        public void Reset()
        {
            position = 0;
        }

        private byte ByteAt(int index)
        {
            long address = head + index;
            if (address > hiBoundary)
            {
                address = address - hiBoundary - 1 + loBoundary;
            }
            return data[address];
        }
    }
}
