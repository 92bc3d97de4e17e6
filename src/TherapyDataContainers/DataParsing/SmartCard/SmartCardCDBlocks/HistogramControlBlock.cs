namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// Where the histograms of a detail data block lie: their region, the first one and how many there are.
    /// </summary>
    public class HistogramControlBlock
    {
        /// <summary>
        /// Gets or sets whether the control block was valid.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets the address of the first histogram.
        /// </summary>
        public uint BeginData { get; set; }

        /// <summary>
        /// Gets or sets the number of histograms.
        /// </summary>
        public uint NumberItems { get; set; }

        /// <summary>
        /// Gets or sets the region's first address.
        /// </summary>
        public uint BlockLoBoundary { get; set; }

        /// <summary>
        /// Gets or sets the region's last address.
        /// </summary>
        public uint BlockHiBoundary { get; set; }
    }
}
