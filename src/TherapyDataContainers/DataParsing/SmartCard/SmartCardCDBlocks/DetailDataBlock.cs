namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// The detail data control block at the start of an advanced card data block: where its
    /// profile log, its histograms and its long-term log lie.
    /// </summary>
    public class DetailDataBlock
    {
        /// <summary>
        /// The kinds of region that a sub control block points at.
        /// </summary>
        public enum SubBlockType
        {
            /// <summary>A sleep device's profile log.</summary>
            PCB,

            /// <summary>A sleep device's long-term log (trend and questionnaires).</summary>
            FCCB,

            /// <summary>A ventilator's profile log.</summary>
            ProfileCDB,

            /// <summary>A ventilator's long-term log (trend and questionnaires).</summary>
            FosqCDB
        }

        /// <summary>
        /// Gets or sets the version that the block must have.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the profile log's control block.
        /// </summary>
        public SubControlBlock PCB { get; set; }

        /// <summary>
        /// Gets or sets the histograms' control block.
        /// </summary>
        public HistogramControlBlock HCB { get; set; }

        /// <summary>
        /// Gets or sets the long-term log's control block.
        /// </summary>
        public SubControlBlock FCCB { get; set; }
    }
}
