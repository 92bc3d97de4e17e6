using System.Collections;

using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.PTD;

using Encore.Utilities;
using Encore.Logger;

using CalveLin.TherapyDataContainers.DataParsing.Common;


namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance
{
    using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;

	/// <summary>
    /// Contains logic common to parsing any of the sleep-type devices
    /// </summary>
    public abstract class SleepDeviceHistogramFactory
    {
        /// <summary>
        /// Should return the whole pressurre histogram for current device
        /// </summary>
        /// <param name="qEnumerator"></param>
        /// <returns>Histogram. Can return null if session doesn't contain valid data</returns>
        protected abstract PressureHistogram parseSessionHistogram(OneTimeCircularQEnumerator qEnumerator);

        protected ByteManipulator parsingUtility;

        /// <summary>
        /// How many bytes per entry for current histogram
        /// </summary>
        protected abstract int HistogramSize { get; }

        public SleepDeviceHistogramFactory()
		{
            parsingUtility = new ByteManipulator();
        }

        /// <summary>
        /// Returns one histogram per full HistogramSize span, starting at headPtr. A trailing span
        /// shorter than HistogramSize is left unread.
        /// </summary>
        public ArrayList getHistograms(byte[] data, uint loBoundary,
            uint hiBoundary, int headPtr,
            int numberStats)
        {
            ArrayList hists = new ArrayList();
            // This is the index of the last byte of numberStats consecutive entries, before any
            // wrap.
            int hiLim = headPtr + HistogramSize * numberStats - 1;
            // An end past hiBoundary wraps once to loBoundary. With lo 100, hi 999, head 900, size
            // 294 and one stat, hiLim 1193 wraps to 293: 100 bytes to the top plus 194 from the
            // bottom gives 294.
            int hiLimWrapped =
                (uint)(hiLim) <= hiBoundary
                   ? hiLim
                   : (int)(hiLim - hiBoundary + loBoundary - 1);

            DataBlockAsCircularQ histBlk = new DataBlockAsCircularQ(data,
                loBoundary,
                hiBoundary,
                headPtr,
                hiLimWrapped);
            OneTimeCircularQEnumerator qEnumerator = (OneTimeCircularQEnumerator)histBlk.GetEnumerator();
            // Each pass consumes exactly HistogramSize bytes.
            while (qEnumerator.HowManyBytesRemain >= HistogramSize)
            {
                PressureHistogram aHist = parseSessionHistogram(qEnumerator);
                hists.Add(aHist);
            }
            return hists;
        }
    }
}
