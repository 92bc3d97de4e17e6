using CalveLin.TherapyDataContainers.DataParsing.Interfaces;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The card information block: where the card's other blocks lie. A block of an unknown version holds only its version.
    /// </summary>
    public class CardInformationBlock : IDeviceDataFormat
    {
        /// <summary>
        /// Initializes a block of the given version.
        /// </summary>
        /// <param name="version">The block's version.</param>
        public CardInformationBlock(byte version)
        {
            Version = version;
        }

        /// <summary>
        /// Gets the block's version.
        /// </summary>
        public byte Version { get; private set; }
    }
}
