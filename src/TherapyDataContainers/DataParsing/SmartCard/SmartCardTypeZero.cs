using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard
{
    /// <summary>
    /// A smart card of type 0 ("RI" cards) and the blocks read from it.
    /// </summary>
    public class SmartCardTypeZero : SmartCardBase
    {
        /// <summary>
        /// The card ID of type 0 cards: "RI".
        /// </summary>
        public const ushort TypeZeroCardID = 21065;

        /// <summary>
        /// Initializes a type 0 card with its blocks; a block that could not be read is null.
        /// </summary>
        /// <param name="cib">The card information block.</param>
        /// <param name="uidb">The user ID block.</param>
        /// <param name="cpb">The card prescription block.</param>
        /// <param name="cdcb">The card data control block.</param>
        /// <param name="cdb">The card data block.</param>
        public SmartCardTypeZero(CardInformationBlock cib, UserIDBlock uidb, CardPrescriptionBlock cpb, CardDataControlBlock cdcb, CardDataBlock cdb)
            : base(TypeZeroCardID, 0)
        {
            CIB = cib;
            UIDB = uidb;
            CPB = cpb;
            CDCB = cdcb;
            CDB = cdb;
        }

        /// <summary>
        /// Gets the card information block.
        /// </summary>
        public CardInformationBlock CIB { get; private set; }

        /// <summary>
        /// Gets the user ID block.
        /// </summary>
        public UserIDBlock UIDB { get; private set; }

        /// <summary>
        /// Gets the card prescription block.
        /// </summary>
        public CardPrescriptionBlock CPB { get; private set; }

        /// <summary>
        /// Gets the card data control block.
        /// </summary>
        public CardDataControlBlock CDCB { get; private set; }

        /// <summary>
        /// Gets the card data block.
        /// </summary>
        public CardDataBlock CDB { get; private set; }
    }
}
