using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The card prescription block, version 0 (22 bytes).
    /// </summary>
    public class CardPrescriptionBlockV0 : CardPrescriptionBlock
    {
        private readonly uint start;

        /// <summary>
        /// Initializes a block that starts at the given address.
        /// </summary>
        /// <param name="start">Address of the block's first byte.</param>
        public CardPrescriptionBlockV0(uint start)
            : base(0)
        {
            this.start = start;
            DeviceSettings = new List<DeviceSetting>();
        }

        /// <summary>
        /// Gets the address of the prescription type.
        /// </summary>
        public uint PrescriptionTypeOffset
        {
            get { return start + 1; }
        }

        /// <summary>
        /// Gets the address of the format code.
        /// </summary>
        public uint FormatCodeOffset
        {
            get { return start + 2; }
        }

        /// <summary>
        /// Gets the address of the erase permission.
        /// </summary>
        public uint ErasePermissionOffset
        {
            get { return start + 3; }
        }

        /// <summary>
        /// Gets the address of the ready-for-use flag.
        /// </summary>
        public uint ReadyForUseOffset
        {
            get { return start + 4; }
        }

        /// <summary>
        /// Gets the address of the prescription data (16 bytes).
        /// </summary>
        public uint DataOffset
        {
            get { return start + 5; }
        }

        /// <summary>
        /// Gets the address of the block's checksum.
        /// </summary>
        public uint RecordedChecksumOffset
        {
            get { return start + 21; }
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
        /// Gets or sets the prescription type.
        /// </summary>
        public byte PrescrType { get; set; }

        /// <summary>
        /// Gets or sets the format code.
        /// </summary>
        public byte FormatCode { get; set; }

        /// <summary>
        /// Gets or sets the erase permission.
        /// </summary>
        public byte ErasePermission { get; set; }

        /// <summary>
        /// Gets or sets the ready-for-use flag.
        /// </summary>
        public byte ReadyForUse { get; set; }

        /// <summary>
        /// Gets the prescribed device settings.
        /// </summary>
        public List<DeviceSetting> DeviceSettings { get; private set; }

        /// <summary>
        /// Adds a prescribed device setting.
        /// </summary>
        /// <param name="setting">The setting to add.</param>
        public void AddDeviceSetting(DeviceSetting setting)
        {
            DeviceSettings.Add(setting);
        }
    }
}
