using System;

using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;

using Encore.Utilities;


namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks
{
    public class FOSQuestionnaireFactory
    {
        private enum FOSQuestionnaireLayout
        {
            numberScores = 0x00,
            Scores = 0x01,
        }

        public FOSQuestionnaireFactory()
        {
        }

        /// <summary>
        /// Builds one FOSQData per raw session, in session order. A malformed session aborts the
        /// whole call with the exception raised below.
        /// </summary>
        public static QuestionnairesData Create(RawSessions fosqRawSessions)
        {
            QuestionnairesData questionnaires = new QuestionnairesData();

            foreach (RawSession rawSession in fosqRawSessions)
            {
                questionnaires.Questionnaires.Add(CreateFOSQuestionnaire(rawSession));
            }

            return questionnaires;
        }

        /// <summary>
        /// CreateFOSQuestionnaire
        /// </summary>
        /// <param name="fosqSession"></param>
        /// <returns></returns>
        private static FOSQData CreateFOSQuestionnaire(RawSession fosqSession)
        {
            try
            {
                DateTime sessionHeaderTimeStamp = Conversions.CtimeStructureToDateTime(fosqSession.TimeStamp);

                // The first 2 bytes after the header is the count of questions

                int numberOfQuestions = fosqSession[0];

                // Create Questionnaire
                FOSQData fosqQ = new FOSQData(sessionHeaderTimeStamp);
                Question question = null;

                // Question numbers are 1-based and answers start at byte 1. Questions 1 and 2
                // share byte 1 (high nibble, then low), and questions 3 and 4 share byte 2. Each
                // answer is therefore 0 to 15.
                for (int ii = 1; ii <= numberOfQuestions; ii++)
                {
                    question = new Question();
                    question.QuestionNumber = ii;

                    // 2 answers per byte in the questionnaire data block
                    // even numbers appear in the lower nibble of each byte
                    // odd numbers appear in the upper nibble of each byte
                    if (ii % 2 == 1)
                        question.Answer = fosqSession[ii / 2 + 1] >> 4;
                    else
                        question.Answer = fosqSession[ii / 2 + 0] & 0x0F;

                    fosqQ.Questions.Add(question);
                }
                return fosqQ;
            }
            catch (IndexOutOfRangeException ioorException)
            {
                // A question count larger than the stored answers surfaces here as an invalid
                // format, rather than as a bare index error.
                throw new InvalidSmartcardFormatException("CDB - Invalid FOSQ", ioorException);
            }
        }
    }
}
