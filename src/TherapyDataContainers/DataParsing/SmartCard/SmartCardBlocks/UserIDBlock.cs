using CalveLin.TherapyDataContainers.DataParsing.Interfaces;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The user ID block: the patient and the device. A block of an unknown version holds only its version.
    /// </summary>
    public class UserIDBlock : IDeviceDataFormat
    {
        /// <summary>
        /// Initializes a block of the given version.
        /// </summary>
        /// <param name="version">The block's version.</param>
        public UserIDBlock(byte version)
        {
            Version = version;
        }

        /// <summary>
        /// Gets the block's version.
        /// </summary>
        public byte Version { get; private set; }
    }
}
