using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Xunit;

namespace CalveLin.TherapyParsing.SmartCard.Tests
{
    public class SimpleComplianceTests
    {
        private const byte TherapySession = 0x01;
        private const byte Questionnaire = 0x02;
        private static readonly DateTime Night = new DateTime(2024, 3, 1, 22, 0, 0);

        // CPAP (1 cmH2O steps), AutoOn: pressure 10; ramp start +5 min, pressure 12 +30 min, ramp end +10 min; AutoOff after 300 min.
        private static readonly byte[] Cpap = { 0x01, 0x03, 10, 0x03, 5, 0x01, 12, 30, 0x04, 10, 0x7F, 0x03, 0x01, 0x2C };

        [Fact]
        public void EachSessionTypeGivesItsSettingsEventsAndStop()
        {
            byte[] biLevel = { 0x03, 0x01, 15, 8, 0x0A, 16, 20, 0x0B, 9, 0, 0x7E, 0x03, 1, 0x7F, 0x02, 0x01, 0x18 };
            byte[] smartAuto = { 0x02, 0x02, 40, 150, 0x07, 85, 10, 0x05, 45, 5, 0x06, 140, 5, 0x7F, 0x81, 0x00, 0x3C };
            byte[] microCFlex = { 0x09, 0x09, 105, 2, 3, 0x0C, 3, 15, 0x0D, 4, 5, 0x01, 110, 10, 0x7F, 0x01, 0x00, 0x5A };
            byte[] splitNight = { 0x04, 0x01, 0x7F, 0x01, 0x00, 0x10 };

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), Session(1, biLevel), Session(2, smartAuto), Session(3, microCFlex), Session(4, splitNight));

            Assert.Equal(4, cdb.Sessions.Count);
            AssertSession(cdb.Sessions[0], 0, TherapyModes.CPAP, SessionStartConditions.AutoOn, SessionStopConditions.AutoOff, 300,
                "CP 10 @0", "PrescribedCPAP 10 @0", "DeviceOn @0", "SessionStart @0", "SessionRampStart @5", "PrescribedCPAP 12 @35", "SessionRampEnd @45");
            AssertSession(cdb.Sessions[1], 1, TherapyModes.BiLevel, SessionStartConditions.ManualButtonPress, SessionStopConditions.SerialCommand, 280,
                "IPAP 15 @0", "PrescribedIPAP 15 @0", "EPAP 8 @0", "PrescribedEPAP 8 @0", "DeviceOn @0", "SessionStart @0",
                "PrescribedIPAP 16 @20", "PrescribedEPAP 9 @20", "SessionRampStart @276");
            AssertSession(cdb.Sessions[2], 2, TherapyModes.AutoCPAP, SessionStartConditions.SerialCommand, SessionStopConditions.TherapyStopped, 60,
                "AutoCPAPMin 40 @0", "AutoCPAPMax 150 @0", "PrescribedCPAP 40 @0", "DeviceOn @0", "SessionStart @0",
                "PrescribedCPAP 8.5 @10", "AutoCPAPMin 45 @15", "AutoCPAPMax 140 @20");
            AssertSession(cdb.Sessions[3], 3, TherapyModes.CPAPCFLEX, SessionStartConditions.TherapyRestored, SessionStopConditions.ManualButtonPress, 90,
                "CP 10.5 @0", "PrescribedCPAP 10.5 @0", "FlexComfort 2 @0", "Humidity 3 @0", "DeviceOn @0", "SessionStart @0",
                "FlexComfort 3 @15", "Humidity 4 @20", "PrescribedCPAP 11 @30");
        }

        [Theory]
        [InlineData(new byte[] { 0x0C, 0x01, 10, 0x7F, 0x01, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x0B, 10, 0x7F, 0x01, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x01, 10, 0x7F, 0x08, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x01, 10, 0x08, 1, 2, 0x7F, 0x01, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x01, 10, 0x0A, 12, 5, 0x7F, 0x01, 0x00, 0x10 })]
        public void AnUnknownTypeConditionOrEventMakesTheCardUnreadable(byte[] payload)
        {
            Assert.Throws<InvalidSmartcardFormatException>(() => ReadLog(1, Session(0, payload)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ALogThatWrapsRoundTheCardDataBlockReadsTheSame(bool endsOnTheLastByte)
        {
            byte[] log = Session(0, Cpap).Concat(Session(1, Cpap)).ToArray();
            int head = 0x3F0;
            int cdbEnd = endsOnTheLastByte ? head + log.Length - 1 : head + 15;
            CardImage image = new CardImage(1, head, 0, cdbEnd);
            int tail = image.Write(head, log, CardImage.CdbStart, cdbEnd);
            image.WriteCdcb(1, head, tail, true);

            SimpleComplianceEventCDB cdb = (SimpleComplianceEventCDB)image.Read().CDB;

            Assert.Equal(new[] { Night, Night.AddDays(1) }, cdb.Sessions.Select(s => s.SessionStartTime));
            Assert.All(cdb.Sessions, s => Assert.Equal(7, s.EventLog.Count));
        }

        [Fact]
        public void AQuestionnairePacketGivesItsAnswers()
        {
            byte[] questionnaire = CardImage.Packet(Questionnaire, CardImage.Seconds(Night.AddHours(9)), 5, 0x12, 0x34, 0x50);

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), questionnaire);

            Assert.Single(cdb.Sessions);
            FOSQData fosq = Assert.Single(cdb.Questionnaires.Questionnaires);
            Assert.Equal(Night.AddHours(9), fosq.TimeStamp);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, fosq.Questions.Select(q => q.QuestionNumber));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, fosq.Questions.Select(q => q.Answer));
        }

        [Fact]
        public void ABadPacketIsSetAsideAndThePacketsAroundItAreRead()
        {
            byte[] spoiled = Session(1, Cpap);
            spoiled[spoiled.Length - 1]++;
            byte[] tooShort = { 0xFE, TherapySession, 0x00 };

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), spoiled, tooShort, Session(2, Cpap));

            Assert.Equal(new[] { Night, Night.AddDays(2) }, cdb.Sessions.Select(s => s.SessionStartTime));
            Assert.Equal(2, cdb.InvalidSessions.Count);
            Assert.All(cdb.InvalidSessions, s => Assert.Equal(SessionErrorStatus.InvalidSequenceNumber, s.ErrorStatus));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void APacketThatRepeatsATimeStampIsDropped(bool sameContent, int sessionsKept)
        {
            byte[] repeat = sameContent ? Session(0, Cpap) : CardImage.Packet(TherapySession, CardImage.Seconds(Night), Cpap.Take(Cpap.Length - 1).Append((byte)0x2D).ToArray());

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), repeat);

            Assert.Equal(sessionsKept, cdb.Sessions.Count);
            RawSession dropped = Assert.Single(cdb.InvalidSessions);
            Assert.Equal(SessionErrorStatus.DuplicateSessionStartTime, dropped.ErrorStatus);
        }

        [Fact]
        public void ConvertMakesDurationBasedSessionsWithSummaries()
        {
            PatientTherapyDeviceData ptd = LogImage(1, Session(0, Cpap), Session(1, Cpap)).Convert();

            Assert.Equal(InteractionTypes.SmartCard, ptd.InteractionType);
            Assert.Equal(InteractionTypes.SmartCard, ptd.Sessions.InteractionType);
            Assert.Equal(2, ptd.Sessions.Count);
            TherapySession session = ptd.Sessions[0];
            Assert.Equal(new[] { 35.0, 265.0 }, session.EventLog.OfType<PressureChangeEvent>().Select(e => e.Duration.TotalMinutes));
            Assert.All(ptd.Sessions, s => Assert.Equal(TherapyModes.CPAP, Assert.IsType<TherapyDeviceSummary>(s.TherapyDeviceSummary).TherapyMode));
        }

        [Fact]
        public void ConvertJoinsAnAutoOnSessionToTheOneBeforeItOnVersion9()
        {
            byte[] first = CardImage.Packet(TherapySession, CardImage.Seconds(Night), 0x01, 0x01, 10, 0x7F, 0x03, 0x00, 60);
            byte[] second = CardImage.Packet(TherapySession, CardImage.Seconds(Night.AddMinutes(90)), 0x01, 0x03, 11, 0x7F, 0x01, 0x00, 30);

            PatientTherapyDeviceData ptd = LogImage(9, first, second).Convert();

            TherapySession session = Assert.Single(ptd.Sessions);
            Assert.Equal(DeviceDataSource.Modem, session.DataSource);
            Assert.Equal(TimeSpan.FromMinutes(120), session.Duration);
            Assert.Equal(new[] { "CP 10 @0", "PrescribedCPAP 10 @0", "DeviceOn @0", "SessionStart @0", "PatientDisconnect @60", "PatientConnect @90",
                "CP 11 @90", "PrescribedCPAP 11 @90", "DeviceOn @90", "SessionStart @90" }, session.EventLog.Select(Describe));
        }

        private static byte[] Session(int day, byte[] payload)
        {
            return CardImage.Packet(TherapySession, CardImage.Seconds(Night.AddDays(day)), payload);
        }

        private static CardImage LogImage(byte cdbVersion, params byte[][] packets)
        {
            byte[] log = CardImage.Join(packets);
            CardImage image = new CardImage(cdbVersion, CardImage.CdbStart, CardImage.CdbStart + log.Length);
            image.Write(CardImage.CdbStart, log);
            return image;
        }

        private static SimpleComplianceEventCDB ReadLog(byte cdbVersion, params byte[][] packets)
        {
            return (SimpleComplianceEventCDB)LogImage(cdbVersion, packets).Read().CDB;
        }

        private static void AssertSession(TherapySession session, int day, TherapyModes mode, SessionStartConditions start, SessionStopConditions stop, int minutes, params string[] events)
        {
            Assert.Equal(Night.AddDays(day), session.SessionStartTime);
            Assert.Equal(mode, session.TherapyMode);
            Assert.Equal(DeviceDataSource.SmartCard, session.DataSource);
            Assert.Equal(start, session.StartCondition);
            Assert.Equal(stop, session.StopCondition);
            Assert.Equal(TimeSpan.FromMinutes(minutes), session.Duration);
            Assert.Equal(events, session.EventLog.Select(Describe));
        }

        private static string Describe(DeviceEvent e)
        {
            string value = e is PressureChangeEvent p ? " " + p.Pressure.ToString(CultureInfo.InvariantCulture)
                : e is SettingsChangeEvent s ? " " + s.Setting.ToString(CultureInfo.InvariantCulture) : string.Empty;
            return e.GetType().GetProperty("Type").GetValue(e) + value + " @" + e.EventRelativeTime.TotalMinutes.ToString(CultureInfo.InvariantCulture);
        }
    }
}
