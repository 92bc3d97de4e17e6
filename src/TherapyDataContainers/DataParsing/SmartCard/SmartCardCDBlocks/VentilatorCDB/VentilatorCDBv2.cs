using CalveLin.TherapyDataContainers.PTD;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB
{
    /// <summary>
    /// The card data block of a ventilator, CDB version 12.
    /// </summary>
    public class VentilatorCDBv2 : VentilatorCDB
    {
        /// <summary>
        /// Initializes the block.
        /// </summary>
        /// <param name="version">The block's version.</param>
        /// <param name="profileSessions">The sessions of the profile log.</param>
        /// <param name="longTermTrendSessions">The sessions of the long-term trend log.</param>
        /// <param name="questionnaires">The questionnaires of the long-term log.</param>
        /// <param name="invalidProfileSessions">The profile packets that were set aside.</param>
        /// <param name="invalidTrendSessions">The long-term packets that were set aside.</param>
        public VentilatorCDBv2(uint version, TherapySessions profileSessions, TherapySessions longTermTrendSessions, QuestionnairesData questionnaires,
            RawSessions invalidProfileSessions, RawSessions invalidTrendSessions)
            : base(version, profileSessions, longTermTrendSessions, questionnaires, invalidProfileSessions, invalidTrendSessions)
        {
        }
    }
}
