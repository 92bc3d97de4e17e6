namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The card data control block, version 0 (15 bytes): the card data block's version and two copies of its head and tail.
    /// </summary>
    public class CardDataControlBlockV0 : CardDataControlBlock
    {
        private readonly uint start;

        /// <summary>
        /// Initializes a block that starts at the given address.
        /// </summary>
        /// <param name="start">Address of the block's first byte.</param>
        public CardDataControlBlockV0(uint start)
            : base(0)
        {
            this.start = start;
        }

        /// <summary>
        /// Gets the address of the card data block's version.
        /// </summary>
        public uint CDBVersionOffset
        {
            get { return start + 1; }
        }

        /// <summary>
        /// Gets the address of the version checksum.
        /// </summary>
        public uint RecordedVersionChecksumOffset
        {
            get { return start + 2; }
        }

        /// <summary>
        /// Gets the address of copy 1's valid flag.
        /// </summary>
        public uint ValidFlagOneOffset
        {
            get { return start + 3; }
        }

        /// <summary>
        /// Gets the address of copy 1's head.
        /// </summary>
        public uint HeadPtrOneOffset
        {
            get { return start + 4; }
        }

        /// <summary>
        /// Gets the address of copy 1's tail.
        /// </summary>
        public uint TailPtrOneOffset
        {
            get { return start + 6; }
        }

        /// <summary>
        /// Gets the address of copy 1's checksum.
        /// </summary>
        public uint RecordedChecksumOneOffset
        {
            get { return start + 8; }
        }

        /// <summary>
        /// Gets the address of copy 2's valid flag.
        /// </summary>
        public uint ValidFlagTwoOffset
        {
            get { return start + 9; }
        }

        /// <summary>
        /// Gets the address of copy 2's head.
        /// </summary>
        public uint HeadPtrTwoOffset
        {
            get { return start + 10; }
        }

        /// <summary>
        /// Gets the address of copy 2's tail.
        /// </summary>
        public uint TailPtrTwoOffset
        {
            get { return start + 12; }
        }

        /// <summary>
        /// Gets the address of copy 2's checksum.
        /// </summary>
        public uint RecordedChecksumTwoOffset
        {
            get { return start + 14; }
        }

        /// <summary>
        /// Gets or sets the card data block's version.
        /// </summary>
        public byte CDBVersion { get; set; }

        /// <summary>
        /// Gets or sets the version checksum computed over the block.
        /// </summary>
        public byte ComputedVersionChecksum { get; set; }

        /// <summary>
        /// Gets or sets the version checksum recorded on the card.
        /// </summary>
        public byte RecordedVersionChecksum { get; set; }

        /// <summary>
        /// Gets or sets the valid flag of the copy used.
        /// </summary>
        public byte ValidFlag { get; set; }

        /// <summary>
        /// Gets or sets the head of the card data (an address).
        /// </summary>
        public uint BeginData { get; set; }

        /// <summary>
        /// Gets or sets the tail of the card data (an address).
        /// </summary>
        public uint EndData { get; set; }

        /// <summary>
        /// Gets or sets the checksum computed over the copy used.
        /// </summary>
        public byte ComputedControlBlockChecksum { get; set; }

        /// <summary>
        /// Gets or sets the checksum recorded for the copy used.
        /// </summary>
        public byte RecordedControlBlockChecksum { get; set; }
    }
}
