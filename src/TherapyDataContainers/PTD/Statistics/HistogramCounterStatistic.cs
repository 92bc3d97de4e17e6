using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;

namespace CalveLin.TherapyDataContainers.PTD.Statistics
{
    /// <summary>
    /// One counter of a pressure histogram.
    /// </summary>
    public class HistogramCounterStatistic
    {
        /// <summary>
        /// Initializes a new counter.
        /// </summary>
        /// <param name="counterType">What the counter counts.</param>
        /// <param name="value">The counter's value.</param>
        public HistogramCounterStatistic(HistogramCounterTypes counterType, uint value)
        {
            CounterType = counterType;
            Value = value;
        }

        /// <summary>
        /// Gets what the counter counts.
        /// </summary>
        public HistogramCounterTypes CounterType { get; private set; }

        /// <summary>
        /// Gets the counter's value.
        /// </summary>
        public uint Value { get; private set; }
    }
}
