/*
 * Checks the simple-compliance card data block end to end: each test lays out FE-framed session or
 * questionnaire packets, reads the card back through Read or Convert, and compares what comes out
 * with expected values. LogImage puts the packets one after another from the CDB start and points
 * the CDCB head and tail at them. ReadLog casts the block it reads to SimpleComplianceEventCDB.
 * Session stamps each packet at CardImage.Night plus whole days, so the day argument fixes the
 * time-stamp order. Expected event logs are compared as the text that CardImage.Events builds.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Event codes written by CardImage.Packet just before the four-byte time stamp; the reader
        /// uses them to tell sessions from questionnaires.
        /// </summary>
        private const byte TherapySession = 0x01;
        private const byte Questionnaire = 0x02;

        // CPAP (1 cmH2O steps), AutoOn: pressure 10; ramp start +5 min, pressure 12 +30 min, ramp end +10 min; AutoOff after 300 min.
        private static readonly byte[] Cpap = { 0x01, 0x03, 10, 0x03, 5, 0x01, 12, 30, 0x04, 10, 0x7F, 0x03, 0x01, 0x2C };

        /// <summary>
        /// Six packets go in but five sessions come out: the split-night packet (day 4) yields
        /// none, so Sessions[4] is the day-5 session.
        /// </summary>
        [Fact]
        public void EachSessionTypeGivesItsSettingsEventsAndStop()
        {
            byte[] biLevel = { 0x03, 0x01, 15, 8, 0x0A, 16, 20, 0x0B, 9, 0, 0x7E, 0x03, 1, 0x7F, 0x02, 0x01, 0x18 };
            byte[] smartAuto = { 0x02, 0x02, 40, 150, 0x07, 85, 10, 0x05, 45, 5, 0x06, 140, 5, 0x7F, 0x81, 0x00, 0x3C };
            byte[] microCFlex = { 0x09, 0x09, 105, 2, 3, 0x0C, 3, 15, 0x0D, 4, 5, 0x01, 110, 10, 0x7F, 0x01, 0x00, 0x5A };
            byte[] splitNight = { 0x04, 0x01, 0x7F, 0x01, 0x00, 0x10 };
            byte[] microBiFlex = { 0x0B, 0x01, 150, 80, 0x0C, 2, 5, 0x7F, 0x01, 0x00, 0x1E };

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), Session(1, biLevel), Session(2, smartAuto), Session(3, microCFlex), Session(4, splitNight), Session(5, microBiFlex));

            Assert.Equal(5, cdb.Sessions.Count);
            // Offsets add up from the event before: the ramp starts at 5 min (300 s), pressure 12
            // comes 30 min after that (2100 s) and the ramp ends 10 min later (2700 s).
            AssertSession(cdb.Sessions[0], 0, TherapyModes.CPAP, SessionStartConditions.AutoOn, SessionStopConditions.AutoOff, 300,
                "set CP@0=10 PrescribedCPAP@0=10 DeviceOn@0 SessionStart@0 SessionRampStart@300 PrescribedCPAP@2100=12 SessionRampEnd@2700");
            AssertSession(cdb.Sessions[1], 1, TherapyModes.BiLevel, SessionStartConditions.ManualButtonPress, SessionStopConditions.SerialCommand, 280,
                "set IPAP@0=15 PrescribedIPAP@0=15 set EPAP@0=8 PrescribedEPAP@0=8 DeviceOn@0 SessionStart@0 "
                + "PrescribedIPAP@1200=16 PrescribedEPAP@1200=9 SessionRampStart@16560");
            // Here pressures are read in tenths: 40 and 150 give 4 and 15, and 85 gives 8.5. The
            // offsets of 10, 5 and 5 min add up to 600, 900 and 1200 s.
            AssertSession(cdb.Sessions[2], 2, TherapyModes.AutoCPAP, SessionStartConditions.SerialCommand, SessionStopConditions.TherapyStopped, 60,
                "set AutoCPAPMin@0=4 set AutoCPAPMax@0=15 PrescribedCPAP@0=4 DeviceOn@0 SessionStart@0 "
                + "PrescribedCPAP@600=8.5 set AutoCPAPMin@900=4.5 set AutoCPAPMax@1200=14");
            // The C-Flex CPAP pressure is also in tenths (105 gives 10.5, 110 gives 11), and the
            // flex and humidity changes at 15 and 5 min land at 900 and 1200 s.
            AssertSession(cdb.Sessions[3], 3, TherapyModes.CPAPCFLEX, SessionStartConditions.TherapyRestored, SessionStopConditions.ManualButtonPress, 90,
                "set CP@0=10.5 PrescribedCPAP@0=10.5 set FlexComfort@0=2 set Humidity@0=3 DeviceOn@0 SessionStart@0 "
                + "set FlexComfort@900=3 set Humidity@1200=4 PrescribedCPAP@1800=11");
            AssertSession(cdb.Sessions[4], 5, TherapyModes.BiFlex, SessionStartConditions.ManualButtonPress, SessionStopConditions.ManualButtonPress, 30,
                "set IPAP@0=15 PrescribedIPAP@0=15 set EPAP@0=8 PrescribedEPAP@0=8 DeviceOn@0 SessionStart@0 set FlexComfort@300=2");
        }

        /// <summary>
        /// Each row changes one thing in a minimal CPAP session: the session type, the start
        /// condition, the stop condition, an unknown event code, or 0x0A, an event a BiLevel
        /// session accepts, used inside a CPAP session.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x0C, 0x01, 10, 0x7F, 0x01, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x0B, 10, 0x7F, 0x01, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x01, 10, 0x7F, 0x08, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x01, 10, 0x08, 1, 2, 0x7F, 0x01, 0x00, 0x10 })]
        [InlineData(new byte[] { 0x01, 0x01, 10, 0x0A, 12, 5, 0x7F, 0x01, 0x00, 0x10 })]
        public void AnUnknownTypeConditionOrEventMakesTheCardUnreadable(byte[] payload)
        {
            // An unknown value fails the whole read with an exception. A bad checksum does not:
            // that packet is only set aside, as in
            // ABadPacketIsSetAsideAndThePacketsAroundItAreRead.
            Assert.Throws<InvalidSmartcardFormatException>(() => ReadLog(1, Session(0, payload)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ALogThatWrapsRoundTheCardDataBlockReadsTheSame(bool endsOnTheLastByte)
        {
            byte[] log = Session(0, Cpap).Concat(Session(1, Cpap)).ToArray();
            int head = 0x3F0;
            // With endsOnTheLastByte the block ends exactly at the log's last byte, so Write wraps
            // to CdbStart and the tail is CdbStart. Otherwise the block ends 16 bytes after the
            // head and the rest of the log continues from CdbStart.
            int cdbEnd = endsOnTheLastByte ? head + log.Length - 1 : head + 15;
            // The image is built with a placeholder tail of 0 so that the CIB carries cdbEnd. The
            // CDCB is rewritten once Write has returned the real tail.
            CardImage image = new CardImage(1, head, 0, cdbEnd);
            int tail = image.Write(head, log, CardImage.CdbStart, cdbEnd);
            image.WriteCdcb(1, head, tail, true);

            SimpleComplianceEventCDB cdb = (SimpleComplianceEventCDB)image.Read().CDB;

            Assert.Equal(new[] { CardImage.Night, CardImage.Night.AddDays(1) }, cdb.Sessions.Select(s => s.SessionStartTime));
            // Seven events per session is the count of the CPAP event log checked in
            // EachSessionTypeGivesItsSettingsEventsAndStop.
            Assert.All(cdb.Sessions, s => Assert.Equal(7, s.EventLog.Count));
        }

        [Fact]
        public void AQuestionnairePacketGivesItsAnswers()
        {
            // A count of 5 is followed by answers packed one per nibble, high nibble first: 0x12,
            // 0x34, 0x50 read as 1, 2, 3, 4, 5.
            byte[] questionnaire = CardImage.Packet(Questionnaire, CardImage.Seconds(CardImage.Night.AddHours(9)), 5, 0x12, 0x34, 0x50);

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), questionnaire);

            // The questionnaire packet goes to Questionnaires and adds no session.
            Assert.Single(cdb.Sessions);
            FOSQData fosq = Assert.Single(cdb.Questionnaires.Questionnaires);
            Assert.Equal(CardImage.Night.AddHours(9), fosq.TimeStamp);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, fosq.Questions.Select(q => q.QuestionNumber));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, fosq.Questions.Select(q => q.Answer));
        }

        [Fact]
        public void ABadPacketIsSetAsideAndThePacketsAroundItAreRead()
        {
            // The last byte of a packet is its checksum, so raising it by one spoils only the
            // checksum.
            byte[] spoiled = Session(1, Cpap);
            spoiled[spoiled.Length - 1]++;
            // FE, the event code and one time-stamp byte, with the rest of the time stamp and the
            // checksum missing.
            byte[] tooShort = { 0xFE, TherapySession, 0x00 };

            SimpleComplianceEventCDB cdb = ReadLog(1, Session(0, Cpap), spoiled, tooShort, Session(2, Cpap));

            Assert.Equal(new[] { CardImage.Night, CardImage.Night.AddDays(2) }, cdb.Sessions.Select(s => s.SessionStartTime));
            Assert.Equal(2, cdb.InvalidSessions.Count);
            Assert.All(cdb.InvalidSessions, s => Assert.Equal(SessionErrorStatus.InvalidSequenceNumber, s.ErrorStatus));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void APacketThatRepeatsATimeStampIsDropped(bool sameContent, int sessionsKept)
        {
            // When sameContent is false the repeat differs only in its last payload byte (AutoOff
            // after 301 instead of 300 min). Then neither packet is kept in Sessions, yet only one
            // is listed in InvalidSessions.
            byte[] repeat = sameContent ? Session(0, Cpap) : CardImage.Packet(TherapySession, CardImage.Seconds(CardImage.Night), Cpap.Take(Cpap.Length - 1).Append((byte)0x2D).ToArray());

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
            // The first pressure of 10 lasts from 0 until the change at 2100 s (35 min). Pressure
            // 12 then runs to the 300-minute end, 265 min.
            Assert.Equal(new[] { 35.0, 265.0 }, session.EventLog.OfType<PressureChangeEvent>().Select(e => e.Duration.TotalMinutes));
            Assert.All(ptd.Sessions, s => Assert.Equal(TherapyModes.CPAP, Assert.IsType<TherapyDeviceSummary>(s.TherapyDeviceSummary).TherapyMode));
        }

        [Fact]
        public void ConvertJoinsAnAutoOnSessionToTheOneBeforeItOnVersion9()
        {
            // A manual-start CPAP session at 10 that stops by AutoOff after 60 min, followed at
            // +90 min by an AutoOn session at 11 lasting 30 min.
            byte[] first = CardImage.Packet(TherapySession, CardImage.Seconds(CardImage.Night), 0x01, 0x01, 10, 0x7F, 0x03, 0x00, 60);
            byte[] second = CardImage.Packet(TherapySession, CardImage.Seconds(CardImage.Night.AddMinutes(90)), 0x01, 0x03, 11, 0x7F, 0x01, 0x00, 30);

            PatientTherapyDeviceData ptd = LogImage(9, first, second).Convert();

            TherapySession session = Assert.Single(ptd.Sessions);
            Assert.Equal(DeviceDataSource.Modem, session.DataSource);
            // The joined session spans both parts, 90 + 30 = 120 min. The 60 to 90 minute gap
            // shows as PatientDisconnect@3600 and PatientConnect@5400, and pressure 10 lasts until
            // the second part starts at 5400 s.
            Assert.Equal(TimeSpan.FromMinutes(120), session.Duration);
            Assert.Equal("set CP@0=10 PrescribedCPAP@0=10~5400 DeviceOn@0 SessionStart@0 PatientDisconnect@3600 PatientConnect@5400 "
                + "set CP@5400=11 PrescribedCPAP@5400=11~1800 DeviceOn@5400 SessionStart@5400", CardImage.Events(session));
        }

        private static byte[] Session(int day, byte[] payload)
        {
            return CardImage.Packet(TherapySession, CardImage.Seconds(CardImage.Night.AddDays(day)), payload);
        }

        private static CardImage LogImage(byte cdbVersion, params byte[][] packets)
        {
            byte[] log = CardImage.Join(packets);
            // Head and tail are absolute card addresses, with the tail one past the last log byte.
            CardImage image = new CardImage(cdbVersion, CardImage.CdbStart, CardImage.CdbStart + log.Length);
            image.Write(CardImage.CdbStart, log);
            return image;
        }

        private static SimpleComplianceEventCDB ReadLog(byte cdbVersion, params byte[][] packets)
        {
            return (SimpleComplianceEventCDB)LogImage(cdbVersion, packets).Read().CDB;
        }

        private static void AssertSession(TherapySession session, int day, TherapyModes mode, SessionStartConditions start, SessionStopConditions stop, int minutes, string events)
        {
            Assert.Equal(CardImage.Night.AddDays(day), session.SessionStartTime);
            Assert.Equal(mode, session.TherapyMode);
            Assert.Equal(DeviceDataSource.SmartCard, session.DataSource);
            Assert.Equal(start, session.StartCondition);
            Assert.Equal(stop, session.StopCondition);
            Assert.Equal(TimeSpan.FromMinutes(minutes), session.Duration);
            Assert.Equal(events, CardImage.Events(session));
        }
    }
}
