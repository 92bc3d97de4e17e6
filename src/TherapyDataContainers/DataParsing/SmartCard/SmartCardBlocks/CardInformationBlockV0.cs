namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The card information block, version 0 (21 bytes).
    /// </summary>
    public class CardInformationBlockV0 : CardInformationBlock
    {
        private readonly uint start;

        /// <summary>
        /// Initializes a block that starts at the given address.
        /// </summary>
        /// <param name="start">Address of the block's first byte.</param>
        public CardInformationBlockV0(uint start)
            : base(0)
        {
            this.start = start;
        }

        /// <summary>
        /// Gets the address of the user ID block's start address.
        /// </summary>
        public uint StartUIDBOffset
        {
            get { return start + 4; }
        }

        /// <summary>
        /// Gets the address of the user ID block's end address.
        /// </summary>
        public uint EndUIDBOffset
        {
            get { return start + 6; }
        }

        /// <summary>
        /// Gets the address of the prescription block's start address.
        /// </summary>
        public uint StartCPBOffset
        {
            get { return start + 8; }
        }

        /// <summary>
        /// Gets the address of the prescription block's end address.
        /// </summary>
        public uint EndCPBOffset
        {
            get { return start + 10; }
        }

        /// <summary>
        /// Gets the address of the card data control block's start address.
        /// </summary>
        public uint StartCDCBOffset
        {
            get { return start + 12; }
        }

        /// <summary>
        /// Gets the address of the card data control block's end address.
        /// </summary>
        public uint EndCDCBOffset
        {
            get { return start + 14; }
        }

        /// <summary>
        /// Gets the address of the card data block's start address.
        /// </summary>
        public uint StartCDBOffset
        {
            get { return start + 16; }
        }

        /// <summary>
        /// Gets the address of the card data block's end address.
        /// </summary>
        public uint EndCDBOffset
        {
            get { return start + 18; }
        }

        /// <summary>
        /// Gets the address of the block's checksum.
        /// </summary>
        public uint TargetChecksumOffset
        {
            get { return start + 20; }
        }

        /// <summary>
        /// Gets or sets the checksum computed over the block.
        /// </summary>
        public byte ComputedChecksum { get; set; }

        /// <summary>
        /// Gets or sets the checksum recorded on the card.
        /// </summary>
        public byte RecordedChecksum { get; set; }

        /// <summary>
        /// Gets or sets the user ID block's start address.
        /// </summary>
        public uint StartAddrUIDB { get; set; }

        /// <summary>
        /// Gets or sets the user ID block's end address.
        /// </summary>
        public uint EndAddrUIDB { get; set; }

        /// <summary>
        /// Gets or sets the prescription block's start address.
        /// </summary>
        public uint StartAddrCPB { get; set; }

        /// <summary>
        /// Gets or sets the prescription block's end address.
        /// </summary>
        public uint EndAddrCPB { get; set; }

        /// <summary>
        /// Gets or sets the card data control block's start address.
        /// </summary>
        public uint StartAddrCDCB { get; set; }

        /// <summary>
        /// Gets or sets the card data control block's end address.
        /// </summary>
        public uint EndAddrCDCB { get; set; }

        /// <summary>
        /// Gets or sets the card data block's start address.
        /// </summary>
        public uint StartAddrCDB { get; set; }

        /// <summary>
        /// Gets or sets the card data block's end address.
        /// </summary>
        public uint EndAddrCDB { get; set; }
    }
}
