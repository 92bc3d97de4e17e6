using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.PTD;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB
{
    /// <summary>
    /// A simple-compliance card data block: the sessions and questionnaires of its log.
    /// </summary>
    public class SimpleComplianceEventCDB : CardDataBlock
    {
        /// <summary>
        /// Initializes the block.
        /// </summary>
        /// <param name="version">The block's version.</param>
        /// <param name="sessions">The sessions of the log.</param>
        /// <param name="questionnaires">The questionnaires of the log.</param>
        /// <param name="invalidSessions">The packets that were set aside.</param>
        public SimpleComplianceEventCDB(uint version, TherapySessions sessions, QuestionnairesData questionnaires, RawSessions invalidSessions)
            : base(version, questionnaires)
        {
            Sessions = sessions;
            InvalidSessions = invalidSessions;
        }

        /// <summary>
        /// Gets the sessions of the log.
        /// </summary>
        public TherapySessions Sessions { get; private set; }

        /// <summary>
        /// Gets the packets that were set aside.
        /// </summary>
        public RawSessions InvalidSessions { get; private set; }
    }
}
