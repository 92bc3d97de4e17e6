using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.PTD;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance
{
    /// <summary>
    /// An advanced card data block: the sessions of its profile log and of its long-term trend log, and its questionnaires.
    /// </summary>
    public class SleepDeviceCDB : CardDataBlock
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
        public SleepDeviceCDB(uint version, TherapySessions profileSessions, TherapySessions longTermTrendSessions, QuestionnairesData questionnaires,
            RawSessions invalidProfileSessions, RawSessions invalidTrendSessions)
            : base(version, questionnaires)
        {
            ProfileSessions = profileSessions;
            LongTermTrendSessions = longTermTrendSessions;
            InvalidProfileSessions = invalidProfileSessions;
            InvalidTrendSessions = invalidTrendSessions;
        }

        /// <summary>
        /// Gets the sessions of the profile log.
        /// </summary>
        public TherapySessions ProfileSessions { get; private set; }

        /// <summary>
        /// Gets the sessions of the long-term trend log.
        /// </summary>
        public TherapySessions LongTermTrendSessions { get; private set; }

        /// <summary>
        /// Gets the profile packets that were set aside.
        /// </summary>
        public RawSessions InvalidProfileSessions { get; private set; }

        /// <summary>
        /// Gets the long-term packets that were set aside.
        /// </summary>
        public RawSessions InvalidTrendSessions { get; private set; }
    }
}
