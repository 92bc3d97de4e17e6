namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// Where a log of a detail data block lies: its region and the head and tail of its data.
    /// </summary>
    public class SubControlBlock
    {
        /// <summary>
        /// Initializes a control block for a log of the given kind.
        /// </summary>
        /// <param name="type">The kind of log.</param>
        public SubControlBlock(DetailDataBlock.SubBlockType type)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the kind of log.
        /// </summary>
        public DetailDataBlock.SubBlockType Type { get; private set; }

        /// <summary>
        /// Gets or sets whether the control block was valid.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets the address of the log's first byte.
        /// </summary>
        public uint BeginData { get; set; }

        /// <summary>
        /// Gets or sets the address of the log's last byte.
        /// </summary>
        public uint EndData { get; set; }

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
