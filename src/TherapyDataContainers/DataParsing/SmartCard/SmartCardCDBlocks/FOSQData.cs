using System;
using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// A Functional Outcomes of Sleep Questionnaire that the patient answered on the device.
    /// </summary>
    public class FOSQData
    {
        /// <summary>
        /// Initializes a questionnaire answered at the given time.
        /// </summary>
        /// <param name="timeStamp">When the questionnaire was answered.</param>
        public FOSQData(DateTime timeStamp)
        {
            TimeStamp = timeStamp;
            Questions = new List<Question>();
        }

        /// <summary>
        /// Gets when the questionnaire was answered.
        /// </summary>
        public DateTime TimeStamp { get; private set; }

        /// <summary>
        /// Gets the questions and their answers.
        /// </summary>
        public List<Question> Questions { get; private set; }
    }
}
