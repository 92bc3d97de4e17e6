using System;
using System.Collections;
using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// A pressure histogram: the counters that the device kept at each pressure during a session.
    /// </summary>
    public class PressureHistogram : SessionStatisticData, IEnumerable<HistogramCountersAtPressure>
    {
        private readonly List<HistogramCountersAtPressure> counters = new List<HistogramCountersAtPressure>();

        /// <summary>
        /// Initializes a new, empty histogram.
        /// </summary>
        /// <param name="histogramStartTime">Start time of the session that the histogram belongs to.</param>
        public PressureHistogram(DateTime histogramStartTime)
        {
            HistogramStartTime = histogramStartTime;
        }

        /// <summary>
        /// Gets the start time of the session that the histogram belongs to.
        /// </summary>
        public DateTime HistogramStartTime { get; private set; }

        /// <summary>
        /// Adds the counters of one pressure.
        /// </summary>
        /// <param name="countersAtPressure">The counters to add.</param>
        public void Add(HistogramCountersAtPressure countersAtPressure)
        {
            counters.Add(countersAtPressure);
        }

        /// <summary>
        /// Enumerates the counters of each pressure, in the order they were added.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<HistogramCountersAtPressure> GetEnumerator()
        {
            return counters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
