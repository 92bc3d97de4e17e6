/*
 * Tests SmartAuto (CDB version 3) and SleepXPaP (versions 7, 8, 13) cards. SleepCard writes a
 * detail data block control block at the CDB start: a version byte and its checksum, then three
 * doubled 6-byte control blocks for the profile log (+2/+8), the histograms (+14/+20) and the
 * trend log (+26/+32). It also writes histograms from HistogramStart and both logs at fixed
 * addresses for each family. Tests read the card with Read or Convert and compare profile
 * sessions, trend sessions, histograms, summaries and questionnaires as text made by
 * CardImage.Events, Counters, Fields and SecondsAtPressure. Other tests spoil single bytes or
 * whole copies to check that the card is refused or that the second copy is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SmartAutoCDB;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Xunit;

namespace CalveLin.TherapyParsing.SmartCard.Tests
{
    // SmartAuto CPAP (CDB 3) and SleepXPaP (CDB 7, 8, 13) cards: the detail data block at the CDB start, its histograms, profile and long-term logs.
    public class SleepDeviceCardTests
    {
        private const int Ddcb = CardImage.CdbStart;
        /// <summary>
        /// An absolute card address: 0xD8 - 178 = 38, so the histograms start right after the
        /// control block's 38 bytes (offsets 0 to 37). The histogram control head is written as
        /// HistogramStart - Ddcb.
        /// </summary>
        private const int HistogramStart = 0xD8;

        [Fact]
        public void ASmartAutoCardGivesItsProfileAndTrendSessionsAndQuestionnaires()
        {
            byte[] summary = CardImage.Bits(5, 2, 5, 9, 7, 100, 7, 5, 8, 6, 8, 7, 8, 8, 8, 9, 8, 30, 8, 20, 8, 60, 8, 75, 8, 62, 8, 12, 16, 300, 8, 1, 8, 17);
            // The histograms are written in the opposite order to the sessions (Night + 1 h
            // first), yet each session gets the histogram whose start time equals its own, so they
            // are matched by time stamp, not by position.
            CardImage image = SleepCard(3, new[] { CardImage.Night.AddHours(1), CardImage.Night },
                CardImage.Join(Profile(0x03, CardImage.Night, 0x2991, 0xD807, 0xD009, 0x3000, 0x300B, 0xC00F), Profile(0x03, CardImage.Night.AddHours(1), 0x0000, 0xA005)),
                CardImage.Join(Trend(0x04, CardImage.Night, summary, 0x9002, 0xB003, 0xA00A),
                    CardImage.Packet(0x02, CardImage.Seconds(CardImage.Night.AddMinutes(10)), 5, 0x31, 0x42, 0x50)));

            SmartAutoCPAPCDB cdb = Assert.IsType<SmartAutoCPAPCDB>(image.Read().CDB);

            Assert.Equal(new[] { CardImage.Night, CardImage.Night.AddHours(1) }, cdb.ProfileSessions.Select(s => s.SessionStartTime));
            Assert.Equal("Actual@30=8 Normal@30=25 Hypopnea@0 VibratorySnore@0 set EpapSetting@30=10 set IpapSetting@30=12 Actual@60=9 Normal@60=4 "
                + "Actual@90=9 Normal@90=4 Apnea@60 Snore@60 set EpapSetting@105=10 set IpapSetting@105=12 MachineOff@105", CardImage.Events(cdb.ProfileSessions[0]));
            // The duration ends at the last event, MachineOff@105.
            Assert.Equal(TimeSpan.FromSeconds(105), cdb.ProfileSessions[0].Duration);
            Assert.Equal("Actual@30=3 Normal@30=4 MachineOff@35 AutoStart@35", CardImage.Events(cdb.ProfileSessions[1]));
            foreach (TherapySession session in cdb.ProfileSessions)
            {
                Assert.Equal(TherapyModes.SmartAuto, session.TherapyMode);
                Assert.Equal(DeviceDataSource.ResSpiroPcode, session.DataSource);
                PressureHistogram histogram = Assert.IsType<PressureHistogram>(Assert.Single(session.SessionStatistics));
                Assert.Equal(session.SessionStartTime, histogram.HistogramStartTime);
                // A SmartAuto histogram holds 18 pressures from 3 to 20 with 8 counters each, the
                // 144 counters that Histogram writes. Cell 5 therefore holds 0x100 + 5 × 8 = 296
                // to 303.
                Assert.Equal(Enumerable.Range(3, 18), histogram.Select(c => c.Pressure));
                Assert.All(histogram, c => Assert.Equal(PressureType.Cpap, c.HistogramPressureType));
                Assert.Equal("AvgLeak=296 SnoreIndex=297 FlowLimIndex=298 LargeLeak=299 ApneaIndex=300 UA_Index=301 RERA_Index=302 CheyneStokesIndex=303",
                    Counters(histogram.ElementAt(5)));
            }

            TherapySession trend = Assert.Single(cdb.LongTermTrendSessions);
            Assert.Equal(CardImage.Night, trend.SessionStartTime);
            Assert.Equal(TherapyModes.SmartAuto, trend.TherapyMode);
            Assert.Equal("IpapStart@120 EpapStart@300 MachineOff@310 AutoStart@310", CardImage.Events(trend));
            Assert.Equal(TimeSpan.FromSeconds(310), trend.Duration);
            // The 16-bit 300 and the 8-bit 12 in the summary bits show as the TimeSpans 00:05:00
            // and 00:12:00. Fields leaves out zero properties.
            Assert.Equal("ApneaIndex=9 AvgLeak=20 AvgPressure=9.2 FlowLimitationIndex=7 HypopneaIndex=8 MaxLeak=60 MaxTitratedCPAP=12 MinTitratedCPAP=5 "
                + "MinutesLargeLeak=00:12:00 NRAHIndex=5 NinetyPctLeak=30 NinetyPctPressure=10.5 OverallMaxPressureSetting=20 OverallMinPressureSetting=4 "
                + "SecondsApnea=00:05:00 SevereSnoringIndex=6 TherapyMode=SmartAuto VariableBreathingIndex=100",
                Fields(Assert.IsType<SmartAutoTrendSummary>(trend.TherapyDeviceSummary)));

            // The questionnaire packet sits among the trend packets. Its nibbles 3,1 4,2 5,0 give
            // the answers 3, 1, 4, 2, 5.
            FOSQData questionnaire = Assert.Single(cdb.Questionnaires.Questionnaires);
            Assert.Equal(CardImage.Night.AddMinutes(10), questionnaire.TimeStamp);
            Assert.Equal("1:3 2:1 3:4 4:2 5:5", string.Join(" ", questionnaire.Questions.Select(q => q.QuestionNumber + ":" + q.Answer)));
        }

        // Session 2 sets a therapy pressure and the mode (setting types 10 and 12): versions 8 and 13 read them, version 7 discards the session.
        [Theory]
        [InlineData(7, DeviceDataSource.AdvancedComplianceBasicSleepXPaP)]
        [InlineData(8, DeviceDataSource.AdvancedComplianceBasicSleepXPaPE)]
        [InlineData(13, DeviceDataSource.AdvancedComplianceBasicSleepXPaPW)]
        public void ASleepXPaPCardGivesItsSessionsForItsVersion(byte version, DeviceDataSource source)
        {
            // Each version has its own profile packet code, and its trend code is that code plus
            // one.
            byte profileCode = (byte)(version == 7 ? 0x05 : version == 8 ? 0x07 : 0x09);
            // Compared with version 7, later versions read the three leak values in 7 bits, not 8,
            // and add fields read as FlexSetting=2, HumidifierSetting=5 and RampActivation=9.
            // These are the extra 4-, 3- and 4-bit values in the second layout.
            byte[] summary = version == 7
                ? CardImage.Bits(4, 7, 10, 100, 10, 15, 4, 3, 4, 4, 8, 5, 8, 6, 8, 7, 8, 40, 8, 25, 8, 90, 12, 50, 6, 2, 6, 30, 8, 60, 8, 100, 8, 55, 8, 95)
                : CardImage.Bits(4, 7, 10, 100, 10, 15, 4, 3, 4, 4, 8, 5, 8, 6, 8, 7, 7, 40, 7, 25, 7, 90, 12, 50, 3, 5, 4, 9, 6, 2, 6, 30, 4, 2, 8, 60, 8, 100, 8, 55, 8, 95);
            CardImage image = SleepCard(version, new[] { CardImage.Night, CardImage.Night.AddHours(1) },
                CardImage.Join(Profile(profileCode, CardImage.Night, 0x354E, 0x38B4, 0xF20C, 0xC802, 0xE01E),
                    Profile(profileCode, CardImage.Night.AddHours(1), 0xF286, 0xF304, 0x0000)),
                Trend((byte)(profileCode + 1), CardImage.Night, summary, 0xB005, 0xD80A));

            SleepDeviceCDB cdb = Cdb(image);

            TherapySession first = cdb.ProfileSessions[0];
            Assert.Equal(CardImage.Night, first.SessionStartTime);
            Assert.Equal("FromFlex@30=10 SmoothedLeakUpdate@30=39 Hypopnea@0 ModerateSnoring@0 ToFlex@60=11 SmoothedLeakUpdate@60=18 EndRampToActualPressure@60 "
                + "set CPAPMask@60=10 RampToFull@180 RampOut@180 set CPAPMask@210=10 RampToFull@210", CardImage.Events(first));
            Assert.Equal(TimeSpan.FromSeconds(210), first.Duration);
            Assert.Equal(TherapyModes.AutoBiFLEX, first.TherapyMode);
            PressureHistogram histogram = Assert.IsType<PressureHistogram>(Assert.Single(first.SessionStatistics));
            Assert.Equal(CardImage.Night, histogram.HistogramStartTime);
            // A SleepXPaP histogram is 22 pressures × 2 pressure types = 44 cells of 7 counters
            // (308 words). Cell 13 is the second type at the seventh pressure (4 + 6 = 10), and
            // its counters start at 0x100 + 13 × 7 = 347.
            Assert.Equal(44, histogram.Count());
            Assert.Equal(new[] { PressureType.ExhaleRelief, PressureType.Actual }, histogram.Take(2).Select(c => c.HistogramPressureType));
            Assert.Equal(10, histogram.ElementAt(13).Pressure);
            Assert.Equal("AvgLeak=347 SnoreIndex=348 FlowLimIndex=349 ApneaIndex=350 UA_Index=351 RERA_Index=352 CheyneStokesIndex=353", Counters(histogram.ElementAt(13)));
            // Version 7 does not read setting types 10 and 12, so it drops the whole second
            // session, not just those settings.
            if (version == 7)
            {
                Assert.Single(cdb.ProfileSessions);
            }
            else
            {
                TherapySession second = cdb.ProfileSessions[1];
                Assert.Equal("set MinTherapyPressure@0=7 ToFlex@30=4 SmoothedLeakUpdate@30=4", CardImage.Events(second));
                Assert.Equal(TherapyModes.AutoCPAP, second.TherapyMode);
            }

            TherapySession trend = Assert.Single(cdb.LongTermTrendSessions);
            Assert.Equal("BeginPressureOS@5 EndPressureOS@605", CardImage.Events(trend));
            Assert.Equal(TherapyModes.AutoBiFLEX, trend.TherapyMode);
            // Only the data source tells the three versions apart, for profile and trend sessions
            // alike.
            Assert.All(cdb.ProfileSessions.Append(trend), s => Assert.Equal(source, s.DataSource));
            TherapyDeviceSummary trendSummary = trend.TherapyDeviceSummary;
            // Version 7 uses the shorter summary type. That is why the flex, humidifier and ramp
            // fields are added to the expected text only for the other versions.
            Assert.Equal(version == 7 ? typeof(SleepTrendSummary) : typeof(SleepTrendSummary2), trendSummary.GetType());
            Assert.Equal("ApneaIndex=7 AvgLeak=25 " + (version == 7 ? "" : "FlexSetting=2 ") + "FlowLimitationIndex=4 " + (version == 7 ? "" : "HumidifierSetting=5 ")
                + "HypopneaIndex=6 MaxIPAPSetting=19 MaxLeak=90 MaxTitratedEPAP=10 MaxTitratedIPAP=14 MinEPAPSetting=5 MinutesLargeLeak=00:15:00 "
                + "MinutesVarBreathing=01:40:00 NRAHIndex=3 NinetyPctLeak=40 " + (version == 7 ? "" : "RampActivation=9 ")
                + "SecondsApnea=00:05:00 SevereSnoringIndex=5 TherapyMode=AutoBiFLEX ninetyPctEPAP=9.5 ninetyPctIPAP=13.5", Fields(trendSummary));
        }

        // Offsets from the DDCB start that are spoiled (each byte is raised by one): its checksum; its version and checksum;
        // both copies of the profile and of the histogram control block.
        [Theory]
        [InlineData(new[] { 1 }, "CDB - Checksum error in CDB 3")]
        [InlineData(new[] { 0, 1 }, "CDB - Unsupported DDCB version in CDB 3")]
        [InlineData(new[] { 7, 13 }, "CDB - Checksum error in CDB 3")]
        [InlineData(new[] { 19, 25 }, "CDB - Checksum error in CDB 3")]
        public void CreateRefusesABadDetailDataBlock(int[] spoiled, string message)
        {
            CardImage image = OneNightCard();
            foreach (int offset in spoiled)
            {
                image.Data[Ddcb + offset]++;
            }

            InvalidSmartcardFormatException e = Assert.Throws<InvalidSmartcardFormatException>(() => image.Read());
            // Offsets 7 and 13 are the checksum bytes of the two profile control copies (2 + 5, 8
            // + 5), and 19 and 25 those of the histogram copies. The card is refused only when
            // both copies of a block are bad.
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void ABadFirstCopyOfAControlBlockGivesWayToTheSecond()
        {
            CardImage image = OneNightCard();
            // Each first copy is made to differ from the second. The profile copy is empty (head
            // equal to tail) with a spoiled checksum. The histogram copy has its valid flag
            // cleared and its checksum recomputed. The trend copy is empty with a spoiled
            // checksum. A reader that used these copies would find no sessions and no histogram.
            image.WriteControlCopy(Ddcb + 2, 0xB2E - Ddcb, 0xB2E - Ddcb);
            image.Data[Ddcb + 7]++;
            // 294 = 4 time-stamp bytes + 288 counter bytes + 2 closing bytes, the size of one
            // SmartAuto histogram.
            image.WriteControlCopy(Ddcb + 14, HistogramStart + 294 - Ddcb, 1);
            image.Data[Ddcb + 14] = 0;
            image.Data[Ddcb + 19] = image.Sum(Ddcb + 14, 5);
            image.WriteControlCopy(Ddcb + 26, 0x5E00 - Ddcb, 0x5E00 - Ddcb);
            image.Data[Ddcb + 31]++;

            SleepDeviceCDB cdb = Cdb(image);

            TherapySession session = Assert.Single(cdb.ProfileSessions);
            Assert.Equal(CardImage.Night, ((PressureHistogram)Assert.Single(session.SessionStatistics)).HistogramStartTime);
            Assert.Equal(CardImage.Night, Assert.Single(cdb.LongTermTrendSessions).SessionStartTime);
        }

        // Trends at T1 (CPAP), T2 - 6 s (BIPAP, no profile session near it), T2 + 5 s (CFLEX) and T3 (BiFLEX); profile sessions at T1, T2 and T3.
        [Fact]
        public void ConvertGivesDurationsMergesTrendsAndCountsSecondsAtPressure()
        {
            DateTime t2 = CardImage.Night.AddHours(1);
            DateTime t3 = CardImage.Night.AddHours(2);
            // The trends use the second SleepXPaP summary layout (version 8), built with Mode so
            // that only the mode is set.
            CardImage image = SleepCard(8, new[] { CardImage.Night, t2, t3 },
                CardImage.Join(Profile(0x07, CardImage.Night, 0x3000, 0x3400, 0x3800), Profile(0x07, t2, 0x1C00, 0x1C00), Profile(0x07, t3, 0x3000)),
                CardImage.Join(Trend(0x08, CardImage.Night, Mode(0)), Trend(0x08, t2.AddSeconds(-6), Mode(1)),
                    Trend(0x08, t2.AddSeconds(5), Mode(2)), Trend(0x08, t3, Mode(3))));

            PatientTherapyDeviceData ptd = image.Convert();

            Assert.Equal(InteractionTypes.Sleep, ptd.InteractionType);
            // The trend 5 s after T2 merges into the T2 profile session. The one 6 s before it
            // stays a separate trend-only session and comes last.
            Assert.Equal(new[] { CardImage.Night, t2, t3, t2.AddSeconds(-6) }, ptd.Sessions.Select(s => s.SessionStartTime));
            TherapySession cpap = ptd.Sessions[0];
            // SecondsAtPressure adds up the pressure durations for each pressure: two 30-second
            // spans at 10 make 60, and one at 11 makes 30.
            Assert.Equal("Cpap@30=10~30 SmoothedLeakUpdate@30=4~30 Cpap@60=10~30 SmoothedLeakUpdate@60=4~30 Cpap@90=11~30 SmoothedLeakUpdate@90=4~30", CardImage.Events(cpap));
            Assert.Equal(TherapyModes.CPAP, cpap.TherapyDeviceSummary.TherapyMode);
            PressureHistogram histogram = Assert.IsType<PressureHistogram>(cpap.SessionStatistics[0]);
            Assert.Equal(Enumerable.Range(4, 22), histogram.Select(c => c.Pressure));
            Assert.All(histogram, c => Assert.Equal(PressureType.Cpap, c.HistogramPressureType));
            Assert.Equal("AvgLeak=347 SnoreIndex=348 FlowLimIndex=349 ApneaIndex=350 UA_Index=351 RERA_Index=352 CheyneStokesIndex=353 SecondsAtPressure=60",
                Counters(histogram.ElementAt(6)));
            Assert.Equal("10:60 11:30", SecondsAtPressure(histogram));

            TherapySession noMode = ptd.Sessions[1];
            // The merged trend's mode goes to the summary only; the session's own mode stays
            // NotSet.
            Assert.Equal(TherapyModes.NotSet, noMode.TherapyMode);
            Assert.Equal("Cpap@30=7~60 SmoothedLeakUpdate@30=4~30 Cpap@60=7~60 SmoothedLeakUpdate@60=4~30", CardImage.Events(noMode));
            Assert.Equal(TherapyModes.CFLEX, noMode.TherapyDeviceSummary.TherapyMode);
            // Two 60-second durations at 7 add up to 120 s.
            Assert.Equal("7:120", SecondsAtPressure((PressureHistogram)noMode.SessionStatistics[0]));

            TherapySession biLevel = ptd.Sessions[2];
            Assert.Equal("ToFlex@30=10~60 SmoothedLeakUpdate@30=4~30", CardImage.Events(biLevel));
            PressureHistogram biLevelHistogram = Assert.IsType<PressureHistogram>(biLevel.SessionStatistics[0]);
            Assert.Equal(44, biLevelHistogram.Count());
            Assert.Equal(new[] { PressureType.Epap, PressureType.Ipap }, biLevelHistogram.Take(2).Select(c => c.HistogramPressureType));
            // No cell of this bi-level histogram gets seconds at pressure.
            Assert.Equal("", SecondsAtPressure(biLevelHistogram));

            TherapySession trendOnly = ptd.Sessions[3];
            Assert.Equal(TherapyModes.BIPAP, trendOnly.TherapyMode);
            // A session built from a trend alone takes the trend's mode, and its only statistic is
            // the trend summary.
            Assert.IsType<SleepTrendSummary2>(Assert.Single(trendOnly.SessionStatistics));
        }

        // Profile sessions A: a record holding 0xFE; B: event code 7; C: no histogram, kept without one; D: a plain session.
        // Trend sessions: an empty one at A, set aside, and a plain one at B.
        [Fact]
        public void PacketsThatCannotBeReadAreSetAsideAndTheRestAreKept()
        {
            DateTime[] starts = Enumerable.Range(0, 4).Select(h => CardImage.Night.AddHours(h)).ToArray();
            // No histogram is written for starts[2], so session C is kept without one. The
            // histogram for starts[1] is never used because session B is dropped.
            CardImage image = SleepCard(7, new[] { starts[0], starts[1], starts[3] },
                CardImage.Join(Profile(0x05, starts[0], 0xFE0C, 0x0000), Profile(0x05, starts[1], 0x001C), Profile(0x05, starts[2], 0x0000),
                    Profile(0x05, starts[3], 0x0000)),
                CardImage.Join(CardImage.Packet(0x06, CardImage.Seconds(starts[0])), Trend(0x06, starts[1], Mode(0))));

            SleepDeviceCDB cdb = Cdb(image);

            // Session A survives: its 0xFE record byte is doubled by Packet's escaping and read
            // back as one byte.
            Assert.Equal(new[] { starts[0], starts[2], starts[3] }, cdb.ProfileSessions.Select(s => s.SessionStartTime));
            Assert.Equal("set CPAPMask@0=10 ToFlex@30=4 SmoothedLeakUpdate@30=4", CardImage.Events(cdb.ProfileSessions[0]));
            Assert.Empty(cdb.ProfileSessions[1].SessionStatistics);
            Assert.Equal(starts[1], Assert.Single(cdb.LongTermTrendSessions).SessionStartTime);
        }

        [Fact]
        public void CreateRefusesAPacketOfAnotherKind()
        {
            // The profile log of a SmartAuto card holds a trend packet (code 0x04), and the trend
            // log is left empty.
            CardImage wrongKind = SleepCard(3, new[] { CardImage.Night }, Trend(0x04, CardImage.Night, new byte[17]), new byte[0]);

            Assert.Equal("CDB - Unexpected Event Type", Assert.Throws<InvalidSmartcardFormatException>(() => wrongKind.Read()).Message);
        }

        // The histogram starts 11 bytes before the end of its region: it wraps mid-word.
        [Fact]
        public void TheHistogramsWrapAroundTheEndOfTheirRegion()
        {
            CardImage image = SleepCard(3, new DateTime[0], Profile(0x03, CardImage.Night, 0x0000), new byte[0]);
            // The histogram region ends at 0xB2D, the byte before the SmartAuto profile log.
            // Starting 10 bytes before that, 11 bytes fit: the 4 time-stamp bytes, three whole
            // counter words and the first byte of the fourth.
            image.Write(0xB2D - 10, Histogram(3, CardImage.Night), HistogramStart, 0xB2D);
            // This overwrites the control copies that SleepCard wrote with a count of 0, pointing
            // them at the wrapped histogram.
            image.WriteControlCopies(Ddcb + 14, 0xB2D - 10 - Ddcb, 1);

            TherapySession session = Assert.Single(Cdb(image).ProfileSessions);

            PressureHistogram histogram = Assert.IsType<PressureHistogram>(Assert.Single(session.SessionStatistics));
            Assert.Equal(CardImage.Night, histogram.HistogramStartTime);
            Assert.Equal(Enumerable.Range(256, 8).Select(v => (uint)v), histogram.First().Counters.Select(c => c.Value));
        }

        // EPAP 10, off; EPAP 10 and IPAP 12, off 10 s later; EPAP 11, off 10 s later.
        [Fact]
        public void MachineOffRepeatsOnlyTheSettingsThatChanged()
        {
            CardImage image = SleepCard(3, new[] { CardImage.Night }, Profile(0x03, CardImage.Night, 0xD807, 0xC000, 0xD807, 0xD009, 0xC00A, 0xD808, 0xC00A), new byte[0]);

            TherapySession session = Assert.Single(Cdb(image).ProfileSessions);

            // Before each MachineOff only the settings that changed are repeated. The second IPAP
            // 12 is repeated at 10 s, but the EPAP 10 set again with the same value is not.
            Assert.Equal("set EpapSetting@0=10 set EpapSetting@0=10 MachineOff@0 set EpapSetting@0=10 set IpapSetting@0=12 set IpapSetting@10=12 MachineOff@10 "
                + "set EpapSetting@10=11 set EpapSetting@20=11 MachineOff@20", CardImage.Events(session));
        }

        // Summary bits after the common part: codes 2 and 6 (6-bit, half cmH2O), for 8 a flex nibble 2, then 62, 80, 70, 65 (8-bit, tenth cmH2O).
        [Theory]
        [InlineData(7, 0, "LastCPAPpressure=10.2 TherapyMode=CPAP")]
        [InlineData(7, 1, "LastEPAPpressure=10.2 LastIPAPpressure=12 TherapyMode=BIPAP")]
        [InlineData(7, 4, "AveragePressure=10.5 MaxTitratedCPAP=12 MinTitratedCPAP=10.2 NinetyPctPressure=11 OverallMaxAPAPsetting=7 OverallMinAPAPsetting=5 TherapyMode=AutoCPAP")]
        [InlineData(7, 8, "TherapyMode=CPAPautoCSLEEP")]
        [InlineData(8, 0, "CPAPSetting=10.2 TherapyMode=CPAP")]
        [InlineData(8, 1, "EPAPSetting=10.2 IPAPSetting=12 TherapyMode=BIPAP")]
        [InlineData(8, 2, "CPAPSetting=10.2 FlexSetting=2 TherapyMode=CFLEX")]
        [InlineData(8, 3, "EPAPSetting=10.2 FlexSetting=2 IPAPSetting=12 TherapyMode=BiFLEX")]
        [InlineData(8, 4, "AveragePressure=10.5 MaxAPAPSetting=7 MaxTitratedCPAP=12 MinAPAPSetting=5 MinTitratedCPAP=10.2 NinetyPctPressure=11 TherapyMode=AutoCPAP")]
        [InlineData(8, 5, "MaxIPAPSetting=7 MaxTitratedEPAP=10.2 MaxTitratedIPAP=12 MinEPAPSetting=5 TherapyMode=AutoBiPAP ninetyPctEPAP=11 ninetyPctIPAP=10.5")]
        [InlineData(8, 6, "AveragePressure=10.5 FlexSetting=2 MaxAPAPSetting=7 MaxTitratedCPAP=12 MinAPAPSetting=5 MinTitratedCPAP=10.2 NinetyPctPressure=11 TherapyMode=AutoCFLEX")]
        [InlineData(8, 8, "AveragePressure=10.5 FlexSetting=2 MaxAPAPSetting=7 MaxTitratedCPAP=12 MinAPAPSetting=5 MinTitratedCPAP=10.2 NinetyPctPressure=11 TherapyMode=CPAPautoCSLEEP")]
        public void EachModeReadsItsOwnAdditionalSettings(byte version, int mode, string expected)
        {
            // Both layouts hold the same trailing values. Version 8 has 4 more zero bits and a
            // 4-bit flex value of 2, and each mode takes a different subset of these values into
            // its fields.
            byte[] summary = version == 7
                ? CardImage.Bits(4, mode, 32, 0, 32, 0, 24, 0, 6, 2, 6, 6, 8, 62, 8, 80, 8, 70, 8, 65)
                : CardImage.Bits(4, mode, 32, 0, 32, 0, 28, 0, 6, 2, 6, 6, 4, 2, 8, 62, 8, 80, 8, 70, 8, 65);
            // There are no profile packets and no histograms, so only the trend summary is read.
            CardImage image = SleepCard(version, new DateTime[0], new byte[0], Trend((byte)(version == 7 ? 0x06 : 0x08), CardImage.Night, summary));

            TherapySession trend = Assert.Single(Cdb(image).LongTermTrendSessions);

            Assert.Equal(expected, Fields(trend.TherapyDeviceSummary));
        }

        // A SmartAuto card with a profile session (one pressure record) and its histogram, and a trend session, all at CardImage.Night.
        private static CardImage OneNightCard()
        {
            return SleepCard(3, new[] { CardImage.Night }, Profile(0x03, CardImage.Night, 0x0000), Trend(0x04, CardImage.Night, new byte[17]));
        }

        // A card of the given CDB version, both copies of each control block valid: histograms (one per start time) and logs each from the start of its region.
        private static CardImage SleepCard(byte version, DateTime[] histograms, byte[] profileLog, byte[] trendLog)
        {
            bool smartAuto = version == 3;
            CardImage image = new CardImage(version, CardImage.CdbStart, CardImage.CardEnd);
            // The version byte and the byte after it, which the spoiling tests treat as its
            // checksum. SmartAuto uses 2, the SleepXPaP versions 0.
            image.Data[Ddcb] = image.Data[Ddcb + 1] = (byte)(smartAuto ? 2 : 0);
            int at = HistogramStart;
            foreach (DateTime start in histograms)
            {
                // Write returns the next free address, so the histograms sit back to back from
                // HistogramStart.
                at = image.Write(at, Histogram(version, start));
            }
            // For histograms the second control value is the count of histograms, not a tail.
            image.WriteControlCopies(Ddcb + 14, HistogramStart - Ddcb, histograms.Length);
            // Each family has its own fixed log addresses. WriteLog stores head and tail relative
            // to the CDB start.
            image.WriteLog(Ddcb + 2, smartAuto ? 0xB2E : 0x11DA, profileLog);
            image.WriteLog(Ddcb + 26, smartAuto ? 0x5E00 : 0x530C, trendLog);
            return image;
        }


        // A histogram: time stamp, counters 0x100, 0x101, ... (SmartAuto 18 pressures x 8, SleepXPaP 22 pressures x 2 x 7), checksum.
        private static byte[] Histogram(byte version, DateTime start)
        {
            uint seconds = CardImage.Seconds(start);
            // The time stamp goes in as two words, high word first.
            List<byte> bytes = Words(new[] { (int)(seconds >> 16), (int)(seconds & 0xFFFF) });
            // The counters count up from 0x100, so each counter in each cell has a distinct value
            // that the tests can find by position.
            bytes.AddRange(Words(Enumerable.Range(0x100, version == 3 ? 144 : 308)));
            bytes.AddRange(new byte[2]);
            return bytes.ToArray();
        }

        private static byte[] Profile(byte code, DateTime start, params int[] records)
        {
            // 0xFFFF ends the list of records.
            return CardImage.Packet(code, CardImage.Seconds(start), Words(records.Append(0xFFFF)).ToArray());
        }

        // A trend packet: usage records, 0xFF, (SleepXPaP: 4 more bytes,) the summary.
        private static byte[] Trend(byte code, DateTime start, byte[] summary, params int[] usage)
        {
            List<byte> payload = Words(usage);
            payload.Add(0xFF);
            // SleepXPaP trends have 4 extra zero bytes after the 0xFF marker. The SmartAuto trend
            // code 0x04 has none.
            payload.AddRange(new byte[code == 0x04 ? 0 : 4]);
            payload.AddRange(summary);
            return CardImage.Packet(code, CardImage.Seconds(start), payload.ToArray());
        }

        // A SleepTrendSummary2 of the given mode whose other bits are 0.
        private static byte[] Mode(int mode)
        {
            byte[] summary = new byte[18];
            // The mode fills the high nibble of the first byte, the same first 4-bit field that
            // Bits writes in EachModeReadsItsOwnAdditionalSettings.
            summary[0] = (byte)(mode << 4);
            return summary;
        }

        private static SleepDeviceCDB Cdb(CardImage image)
        {
            return Assert.IsAssignableFrom<SleepDeviceCDB>(image.Read().CDB);
        }

        private static List<byte> Words(IEnumerable<int> values)
        {
            return values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToList();
        }

        private static string Counters(HistogramCountersAtPressure counters)
        {
            // CounterType=value pairs in the order the histogram stores them.
            return string.Join(" ", counters.Counters.Select(c => c.CounterType + "=" + c.Value));
        }

        // The pressures with seconds at pressure, as pressure:seconds.
        private static string SecondsAtPressure(PressureHistogram histogram)
        {
            return string.Join(" ", histogram.Select(c => c.Pressure + ":" + c.Counters.Single(s => s.CounterType == HistogramCounterTypes.SecondsAtPressure).Value)
                .Where(s => !s.EndsWith(":0")));
        }

        // The summary's properties that are not zero, as Name=value, ordered by name.
        private static string Fields(object summary)
        {
            return string.Join(" ", summary.GetType().GetProperties().OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + CardImage.Text(p.GetValue(summary))).Where(s => !s.EndsWith("=0") && !s.EndsWith("=00:00:00")));
        }
    }
}
