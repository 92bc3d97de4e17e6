using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The card data block: the therapy data that the device wrote, in the format of its version.
    /// </summary>
    public class CardDataBlock : IDeviceDataFormat
    {
        /// <summary>
        /// Initializes a card data block.
        /// </summary>
        /// <param name="version">The block's version (see <see cref="CardDataBlockVersion"/>).</param>
        /// <param name="questionnaires">The questionnaires that the block holds, or null.</param>
        public CardDataBlock(uint version, QuestionnairesData questionnaires)
        {
            Version = version;
            Questionnaires = questionnaires;
        }

        /// <summary>
        /// Gets the block's version.
        /// </summary>
        public uint Version { get; private set; }

        /// <summary>
        /// Gets the questionnaires that the block holds, or null.
        /// </summary>
        public QuestionnairesData Questionnaires { get; private set; }
    }
}
