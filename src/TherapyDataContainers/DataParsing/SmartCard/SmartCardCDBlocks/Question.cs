namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// A question of a questionnaire and its answer.
    /// </summary>
    public class Question
    {
        /// <summary>
        /// Gets or sets the question's number, from 1.
        /// </summary>
        public int QuestionNumber { get; set; }

        /// <summary>
        /// Gets or sets the answer.
        /// </summary>
        public int Answer { get; set; }
    }
}
