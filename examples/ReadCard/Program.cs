/*
 * Reads a smart card image named on the command line and prints what the library decodes from it,
 * returning 0 on success and 1 on a usage error, an unreadable card or any exception.
 * SmartCardFactory.Create parses the bytes, and the card's ID and type are always printed once the
 * card is read. Only a type-zero card goes further: its user ID, prescription settings and data
 * block version are printed. Its data is then converted into a PatientTherapyDeviceData whose
 * sessions PrintSession lists.
 */
using System;
using System.IO;
using System.Linq;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Statistics;
using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks;

namespace ReadCard
{
    /// <summary>
    /// Reads a smart card image file and prints what the library makes of it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Reads the card image named by the first argument.
        /// </summary>
        /// <param name="args">The card image file.</param>
        /// <returns>0 when the card was read and converted, else 1.</returns>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ReadCard <card image file>");
                return 1;
            }
            try
            {
                IDeviceDataFormat ddf = SmartCardFactory.Create(File.ReadAllBytes(args[0]));
                // A null result from Create passes the cast and is caught by the check below,
                // while a result of another type throws and ends in the catch.
                SmartCardBase card = (SmartCardBase)ddf;
                if (card == null)
                {
                    Console.WriteLine("The card could not be read.");
                    return 1;
                }
                Console.WriteLine("Card ID {0} type {1}", card.CardID, card.CardType);
                // Other card types stop here with success, after only the ID and type are printed.
                SmartCardTypeZero typeZero = card as SmartCardTypeZero;
                if (typeZero == null)
                {
                    return 0;
                }
                // The as-casts skip printing when a block is null or of another version.
                UserIDBlockV2 uidb = typeZero.UIDB as UserIDBlockV2;
                if (uidb != null)
                {
                    Console.WriteLine("Personal ID {0}, patient {1} {2}, serial {3}, model {4}", uidb.PersonalID, uidb.PatientFName, uidb.PatientLName, uidb.SerialNumber, uidb.ModelNumber);
                }
                CardPrescriptionBlockV0 cpb = typeZero.CPB as CardPrescriptionBlockV0;
                if (cpb != null)
                {
                    Console.WriteLine("Prescription type {0}", cpb.PrescrType);
                    foreach (DeviceSetting setting in cpb.DeviceSettings)
                    {
                        Console.WriteLine("  {0} = {1}", setting.Element, setting.Value);
                    }
                }
                // Without a card data block there is nothing to convert, so the run still counts
                // as a success.
                if (typeZero.CDB == null)
                {
                    return 0;
                }
                Console.WriteLine("CDB version {0}", typeZero.CDB.Version);

                PatientTherapyDeviceData ptd = new PatientTherapyDeviceData();
                // Convert fills the empty container from the card, and the sessions printed below
                // come from that container.
                new SmartCardFactory().Convert(ptd, typeZero);
                Console.WriteLine("Serial {0}, model {1}, interaction {2}", ptd.SerialNumber, ptd.ModelNumber, ptd.InteractionType);
                // A block without questionnaires prints 0.
                Console.WriteLine("Questionnaires: {0}", typeZero.CDB.Questionnaires == null ? 0 : typeZero.CDB.Questionnaires.Questionnaires.Count);
                foreach (TherapySession session in ptd.Sessions)
                {
                    PrintSession(session);
                }
                return 0;
            }
            catch (Exception e)
            {
                // Failures while reading the file, parsing or converting all end here and are
                // printed to standard output, not standard error.
                Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }
        }

        private static void PrintSession(TherapySession session)
        {
            Console.WriteLine("Session {0:yyyy-MM-dd HH:mm:ss}, {1}, {2}, {3}", session.SessionStartTime, session.Duration, session.TherapyMode, session.DataSource);
            // Events are grouped by class name plus their Type property, read by reflection; for
            // example, three events of one class with the same Type print as one line ending in
            // "x3".
            foreach (var group in session.EventLog.GroupBy(e => e.GetType().Name + " " + e.GetType().GetProperty("Type").GetValue(e)))
            {
                Console.WriteLine("  {0} x{1}", group.Key, group.Count());
            }
            foreach (SessionStatisticData statistic in session.SessionStatistics)
            {
                PressureHistogram histogram = statistic as PressureHistogram;
                if (histogram == null)
                {
                    // Statistics other than histograms are dumped as name=value pairs of all their
                    // public properties.
                    Console.WriteLine("  {0}: {1}", statistic.GetType().Name,
                        string.Join(", ", statistic.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(statistic))));
                    continue;
                }
                Console.WriteLine("  PressureHistogram {0:yyyy-MM-dd HH:mm:ss}", histogram.HistogramStartTime);
                // A pressure histogram enumerates one counter set per pressure, printed one line
                // each.
                foreach (HistogramCountersAtPressure counters in histogram)
                {
                    Console.WriteLine("    {0} {1}: {2}", counters.Pressure, counters.HistogramPressureType,
                        string.Join(", ", counters.Counters.Select(c => c.CounterType + "=" + c.Value)));
                }
            }
        }
    }
}
