namespace CalveLin.TherapyDataContainers.DataParsing.Common
{
    /// <summary>
    /// Reads big-endian numbers from a circular queue.
    /// </summary>
    public class ByteManipulator
    {
        /// <summary>
        /// Reads a big-endian 4-byte number and steps past it.
        /// </summary>
        /// <param name="qEnumerator">The queue, on the number's first byte.</param>
        /// <returns>The number.</returns>
        public uint FourByte(OneTimeCircularQEnumerator qEnumerator)
        {
            return Read(qEnumerator, 4);
        }

        /// <summary>
        /// Reads a big-endian 2-byte number and steps past it.
        /// </summary>
        /// <param name="qEnumerator">The queue, on the number's first byte.</param>
        /// <returns>The number.</returns>
        public uint TwoByte(OneTimeCircularQEnumerator qEnumerator)
        {
            return Read(qEnumerator, 2);
        }

        private static uint Read(OneTimeCircularQEnumerator qEnumerator, int byteCount)
        {
            uint value = 0;
            for (int i = 0; i < byteCount; i++)
            {
                value = (value << 8) + (byte)qEnumerator.Current;
                qEnumerator.MoveNext();
            }
            return value;
        }
    }
}
