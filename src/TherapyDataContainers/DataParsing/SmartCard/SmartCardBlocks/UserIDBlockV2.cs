namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The user ID block, version 2 (120 bytes).
    /// </summary>
    public class UserIDBlockV2 : UserIDBlock
    {
        private readonly uint start;

        /// <summary>
        /// Initializes a block that starts at the given address.
        /// </summary>
        /// <param name="start">Address of the block's first byte.</param>
        public UserIDBlockV2(uint start)
            : base(2)
        {
            this.start = start;
        }

        /// <summary>
        /// Gets the address of the personal ID (16 bytes).
        /// </summary>
        public uint PersonalIDOffset
        {
            get { return start + 1; }
        }

        /// <summary>
        /// Gets the address of the patient's first name (25 bytes).
        /// </summary>
        public uint PatientFNameOffset
        {
            get { return start + 17; }
        }

        /// <summary>
        /// Gets the address of the patient's last name (25 bytes).
        /// </summary>
        public uint PatientLNameOffset
        {
            get { return start + 42; }
        }

        /// <summary>
        /// Gets the address of the device's serial number (10 bytes).
        /// </summary>
        public uint SerialNumberOffset
        {
            get { return start + 67; }
        }

        /// <summary>
        /// Gets the address of the device's model number (10 bytes).
        /// </summary>
        public uint ModelNumberOffset
        {
            get { return start + 77; }
        }

        /// <summary>
        /// Gets the address of the free text (32 bytes).
        /// </summary>
        public uint TextDataOffset
        {
            get { return start + 87; }
        }

        /// <summary>
        /// Gets the address of the block's checksum.
        /// </summary>
        public uint RecordedChecksumOffset
        {
            get { return start + 119; }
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
        /// Gets or sets the personal ID.
        /// </summary>
        public string PersonalID { get; set; }

        /// <summary>
        /// Gets or sets the patient's first name.
        /// </summary>
        public string PatientFName { get; set; }

        /// <summary>
        /// Gets or sets the patient's last name.
        /// </summary>
        public string PatientLName { get; set; }

        /// <summary>
        /// Gets or sets the device's serial number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the device's model number.
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// Gets or sets the free text.
        /// </summary>
        public string TextData { get; set; }
    }
}
