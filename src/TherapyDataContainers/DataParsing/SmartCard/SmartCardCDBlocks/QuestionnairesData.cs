using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// The questionnaires that a card data block holds.
    /// </summary>
    public class QuestionnairesData
    {
        /// <summary>
        /// Initializes an empty list of questionnaires.
        /// </summary>
        public QuestionnairesData()
        {
            Questionnaires = new List<FOSQData>();
        }

        /// <summary>
        /// Gets the questionnaires.
        /// </summary>
        public List<FOSQData> Questionnaires { get; private set; }
    }
}
