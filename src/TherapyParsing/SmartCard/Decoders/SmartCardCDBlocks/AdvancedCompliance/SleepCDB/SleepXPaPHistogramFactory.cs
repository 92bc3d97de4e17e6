/*
 * Decodes the XPaP device's session pressure histograms from a circular byte queue. The base
 * class's getHistograms calls parseSessionHistogram once for each full record still in the queue.
 * Each record holds a four-byte seconds count, which becomes the timestamp. Next come counter sets
 * for pressures 4 through 25, an ExhaleRelief set and then an Actual set at each pressure. A
 * two-byte trailer ends the record.
 */
using System;

using Encore.Utilities;
using Encore.Logger;

using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.Common;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance.SleepCDB
{
    using CalveLin.TherapyDataContainers.PTD;
    using CalveLin.TherapyDataContainers.PTD.Statistics;
    using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;

    public class SleepXPaPHistogramFactory : SleepDeviceHistogramFactory
    {
        const int lowHistoPressure = 4;
        const int hiHistoPressure = 25;

        public SleepXPaPHistogramFactory() : base()
        {
        }

        /// <summary>
        /// This must equal the bytes that one parseSessionHistogram call consumes, because
        /// getHistograms keeps looping while at least this many bytes remain. The total is 4
        /// timestamp bytes, plus 22 pressures × 2 sets × 7 counters × 2 bytes (616), plus 2 trailer
        /// bytes, giving 622.
        /// </summary>
        protected override int HistogramSize { get { return 622; } }

        protected override PressureHistogram parseSessionHistogram(OneTimeCircularQEnumerator qEnumerator)
        {
            uint seconds1970 = parsingUtility.FourByte(qEnumerator);
            DateTime timestamp = Conversions.CtimeStructureToDateTime(seconds1970);
            PressureHistogram hist = new PressureHistogram(timestamp);

            // Both bounds are inclusive, so 22 pressures are read. At each pressure the
            // ExhaleRelief set must be read before the Actual set, to follow the byte order.
            for (int pressure = lowHistoPressure; pressure <= hiHistoPressure; pressure++)
            {
                HistogramCountersAtPressure countersAtPressure = parseHistogramCountersAtPressure(qEnumerator, pressure, PressureType.ExhaleRelief);
                if (countersAtPressure != null)
                {
                    hist.Add(countersAtPressure);
                }

                countersAtPressure = parseHistogramCountersAtPressure(qEnumerator, pressure, PressureType.Actual);
                if (countersAtPressure != null)
                {
                    hist.Add(countersAtPressure);
                }
            }

            // The trailer is read only to move the enumerator past the record's last two bytes, so
            // that the next call starts on a timestamp.
            parsingUtility.TwoByte(qEnumerator); // Extra space checksum
            return hist;
        }

        private HistogramCountersAtPressure parseHistogramCountersAtPressure(OneTimeCircularQEnumerator qEnumerator, int pressure, PressureType pType)
        {
            // Reads seven two-byte counters in a fixed order. Changing the order or count shifts
            // every later field and breaks the 622-byte size.
            HistogramCountersAtPressure countersAtPressure = new HistogramCountersAtPressure(pressure, pType);
            //Order Follows ZCode

            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.AvgLeak, parsingUtility.TwoByte(qEnumerator)));
            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.SnoreIndex, parsingUtility.TwoByte(qEnumerator)));
                    
            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.FlowLimIndex, parsingUtility.TwoByte(qEnumerator)));

            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.ApneaIndex, parsingUtility.TwoByte(qEnumerator)));
            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.UA_Index, parsingUtility.TwoByte(qEnumerator)));
            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.RERA_Index, parsingUtility.TwoByte(qEnumerator)));
            countersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.CheyneStokesIndex, parsingUtility.TwoByte(qEnumerator)));

            return countersAtPressure;
        }

    }
}
