using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance;
using CalveLin.TherapyDataContainers.PTD;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SleepCDB
{
    /// <summary>
    /// The card data block of a SleepXPaP device.
    /// </summary>
    public class SleepXPaPCDB : SleepDeviceCDB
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
        public SleepXPaPCDB(uint version, TherapySessions profileSessions, TherapySessions longTermTrendSessions, QuestionnairesData questionnaires,
            RawSessions invalidProfileSessions, RawSessions invalidTrendSessions)
            : base(version, profileSessions, longTermTrendSessions, questionnaires, invalidProfileSessions, invalidTrendSessions)
        {
        }
    }
}
