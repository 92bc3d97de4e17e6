using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// The counters of a pressure histogram at one pressure.
    /// </summary>
    public class HistogramCountersAtPressure
    {
        /// <summary>
        /// Initializes a new set of counters.
        /// </summary>
        /// <param name="pressure">The pressure, in cmH2O.</param>
        /// <param name="pressureType">Which pressure the counters were kept at.</param>
        public HistogramCountersAtPressure(int pressure, PressureType pressureType)
        {
            Pressure = pressure;
            HistogramPressureType = pressureType;
            Counters = new List<HistogramCounterStatistic>();
        }

        /// <summary>
        /// Gets the pressure, in cmH2O.
        /// </summary>
        public int Pressure { get; private set; }

        /// <summary>
        /// Gets or sets which pressure the counters were kept at.
        /// </summary>
        public PressureType HistogramPressureType { get; set; }

        /// <summary>
        /// Gets the counters.
        /// </summary>
        public List<HistogramCounterStatistic> Counters { get; private set; }

        /// <summary>
        /// Adds a counter.
        /// </summary>
        /// <param name="counter">The counter to add.</param>
        public void Add(HistogramCounterStatistic counter)
        {
            Counters.Add(counter);
        }
    }
}
