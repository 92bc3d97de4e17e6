using System.Collections;

namespace CalveLin.TherapyDataContainers.DataParsing.Common
{
    /// <summary>
    /// A region of a card image used as a circular queue: the bytes from head to tail, inclusive,
    /// wrapping from the region's high boundary to its low boundary.
    /// </summary>
    public class DataBlockAsCircularQ : IEnumerable
    {
        private readonly byte[] data;
        private readonly uint loBoundary;
        private readonly uint hiBoundary;
        private readonly int head;
        private readonly int tail;

        /// <summary>
        /// Initializes a new queue over a region of the card image.
        /// </summary>
        /// <param name="data">The card image.</param>
        /// <param name="loBoundary">The region's first address.</param>
        /// <param name="hiBoundary">The region's last address.</param>
        /// <param name="head">Address of the queue's first byte.</param>
        /// <param name="tail">Address of the queue's last byte.</param>
        public DataBlockAsCircularQ(byte[] data, uint loBoundary, uint hiBoundary, int head, int tail)
        {
            this.data = data;
            this.loBoundary = loBoundary;
            this.hiBoundary = hiBoundary;
            this.head = head;
            this.tail = tail;
        }

        /// <summary>
        /// Gives an enumerator that reads each byte of the queue once, from head to tail.
        /// </summary>
        /// <returns>A <see cref="OneTimeCircularQEnumerator"/>.</returns>
        public IEnumerator GetEnumerator()
        {
            int count = head <= tail
                ? tail - head + 1
                : (int)(hiBoundary - head + 1) + (int)(tail - loBoundary + 1);
            return new OneTimeCircularQEnumerator(data, loBoundary, hiBoundary, head, count);
        }
    }
}
