using CalveLin.TherapyDataContainers.DataParsing.Interfaces;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard
{
    /// <summary>
    /// A smart card: its ID and type. A card that this library cannot read holds only these.
    /// </summary>
    public class SmartCardBase : IDeviceDataFormat
    {
        /// <summary>
        /// Initializes a card of which only the ID is known.
        /// </summary>
        /// <param name="id">The card ID (the card's first two bytes, big-endian).</param>
        public SmartCardBase(ushort id)
            : this(id, 0)
        {
        }

        /// <summary>
        /// Initializes a card with its ID and type.
        /// </summary>
        /// <param name="id">The card ID (the card's first two bytes, big-endian).</param>
        /// <param name="type">The card type (the card's third byte).</param>
        public SmartCardBase(ushort id, byte type)
        {
            CardID = id;
            CardType = type;
        }

        /// <summary>
        /// Gets the card ID.
        /// </summary>
        public ushort CardID { get; private set; }

        /// <summary>
        /// Gets the card type.
        /// </summary>
        public byte CardType { get; private set; }
    }
}
