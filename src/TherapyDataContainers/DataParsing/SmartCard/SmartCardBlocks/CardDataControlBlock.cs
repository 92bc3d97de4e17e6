using CalveLin.TherapyDataContainers.DataParsing.Interfaces;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The card data control block: the card data block's version and where its data lies. A block of an unknown version holds only its version.
    /// </summary>
    public class CardDataControlBlock : IDeviceDataFormat
    {
        /// <summary>
        /// Initializes a block of the given version.
        /// </summary>
        /// <param name="version">The block's version.</param>
        public CardDataControlBlock(byte version)
        {
            Version = version;
        }

        /// <summary>
        /// Gets the block's version.
        /// </summary>
        public byte Version { get; private set; }
    }
}
