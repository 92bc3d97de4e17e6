/*
 * Tests that build ventilator smart-card images in memory, read them back, and check what the
 * parser makes of them for card versions 6 and 10 (V1), 12 (V2) and 14 (V3). Each test first calls
 * Card to lay out the card, with both control copies of each log aimed at that log's region. It
 * fills the profile and long-term logs with packets made by CardImage.Packet around records from
 * Seven or CardImage.Bits. It then calls Read, and Convert in two tests, and compares the CDB
 * type, sessions, event strings and trend summaries. The refusal cases corrupt the control area or
 * the CDCB and expect an InvalidSmartcardFormatException whose message starts with the given text.
 */
using System;
using System.Linq;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Xunit;

namespace CalveLin.TherapyParsing.SmartCard.Tests
{
    /// <summary>
    /// Packet times are written as offsets from T0, so expected session starts are CardImage.Night
    /// plus the same offsets. Event strings are stamped in seconds from the session start.
    /// </summary>
    public class VentilatorCardTests
    {
        // Regions of the factories: the profile log from 204 (all versions), the long-term log from 0x6C00 (V1) or 23574 (V2, V3).
        private const int ProfileStart = 0xCC;
        private const int V1LongTermStart = 0x6C00;
        private const int V2LongTermStart = 23574;
        /// <summary>
        /// Each log's control area holds two six-byte copies: a valid flag at offset 0 and a
        /// checksum of the first five bytes at offset 5. The second copy's checksum is therefore at
        /// offset 11. The tests corrupt these bytes to steer which copy is used.
        /// </summary>
        private const int ProfileControl = CardImage.CdbStart + 2;
        private const int LongTermControl = CardImage.CdbStart + 14;

        /// <summary>
        /// Night is converted to the card's seconds once, so every packet timestamp below stays
        /// exactly relatable to the expected DateTime values.
        /// </summary>
        private static readonly uint T0 = CardImage.Seconds(CardImage.Night);

        [Theory]
        [InlineData(6, InteractionTypes.CMSEven20Extended, DeviceDataSource.Ventilator_Pesa, "Apnea HighPressure LowPressure")]
        [InlineData(10, InteractionTypes.VentilatorExtended, DeviceDataSource.Ventilator_BondiBlue, "Apnea Hypopnea Leak Speed")]
        public void VersionOneProfileGivesSettingsReadingsAndTheAlarmsOfItsVersion(byte version, InteractionTypes interaction, DeviceDataSource source, string alarms)
        {
            // Blower on 5 s in: mode 3, IPAP 11+4, EPAP 4+4, rise time 3, backup rate 12; then a full profile with Ti 112-100 and alarm bits 1, 8, 16, 64.
            byte[] blowerOn = Seven(58UL << 50 | 3UL << 43 | 11UL << 37 | 4UL << 32 | 3UL << 29 | 12UL << 23 | 5);
            // The full profile's events fall 120 s after the blower-on record, at 125, which is
            // also the session's duration. TidalVolume is exhaled volume times breath rate over
            // 1000: 450 × 15 / 1000 = 6.75. The low seven bits 0x59 set alarm bits 64, 16, 8 and
            // 1, and the version decides which four alarm names they map to.
            byte[] full = Seven(12UL << 50 | 5UL << 45 | 6UL << 40 | 45UL << 32 | 9UL << 27 | 40UL << 20 | 15UL << 14 | 112UL << 7 | 0x59);
            // A version-one card takes its profile log in packet type 0x0B; the long-term log is
            // left empty.
            CardImage image = Card(version, CardImage.Packet(0x0B, T0, CardImage.Join(blowerOn, full)), new byte[0]);

            // Both version 6 and version 10 parse to the same VentilatorCDBv1. Only the
            // interaction type, data source and alarm names differ between them.
            VentilatorCDBv1 cdb = Assert.IsType<VentilatorCDBv1>(image.Read().CDB);

            Assert.Equal(interaction, cdb.ProfileSessions.InteractionType);
            TherapySession session = Assert.Single(cdb.ProfileSessions);
            Assert.Equal(CardImage.Night, session.SessionStartTime);
            Assert.Equal(source, session.DataSource);
            Assert.Equal(TherapyModes.CPAP_VPaP_T, session.TherapyMode);
            Assert.Equal(TimeSpan.FromSeconds(125), session.Duration);
            // The alarm events are stamped at 5, the blower-on time, not at 125 where the
            // profile's readings land.
            Assert.Equal("MachineOn@5 TherapyOn@5 set IPAP@5=15 set EPAP@5=8 set RiseTime@5=3 set BackUpRate@5=12 "
                + "IPAP@125=16 EPAP@125=9 SmartcardAvgIntentionalLeak@125=30 SmartCardAvgExhaledTidalVolume@125=450 "
                + "SmartcardPeakInsFlow@125=45 PctTrigPresBreaths@125=40 BreathRate@125=15 TidalVolume@125=6.75 Ti@5=12 "
                + string.Join(" ", alarms.Split(' ').Select(a => a + "@5")), CardImage.Events(session));
        }

        [Fact]
        public void VersionOneTransitionsGiveTheirStatesAndBlankDataOnlyMovesTheClock()
        {
            // Clock trace: blower on at 0, e-start at 30. The blank adds 120 s and the power-on
            // adds 20 s, giving 170. The full profile adds 120 s, giving 290, and the power-off
            // adds 15 s, giving 305. The second blank adds 120 s and the last power-on adds 5 s,
            // giving 430, the session duration.
            byte[] log = CardImage.Join(
                Seven(58UL << 50 | 0UL << 43 | 20UL << 37 | 6UL << 32 | 1UL << 29 | 8UL << 23),  // blower on, CPAP 6+4
                Seven(57UL << 50 | 2UL << 43 | 7UL << 38 | 30),                                 // e-start 30 s on, alarm 2, apnea 7
                Seven(20UL << 50 | 3UL << 45),                                                  // blank
                Seven(60UL << 50 | 20),                                                         // power on 20 s on
                Seven(3UL << 50 | 6UL << 45 | 2UL << 40 | 30UL << 32 | 4UL << 27 | 12UL << 14 | 25UL << 7),
                Seven(59UL << 50 | 15),                                                         // power off 15 s on
                Seven(1UL << 50),                                                               // blank
                Seven(60UL << 50 | 5));                                                         // power on: no setting changed
            // Version 6 is enough here; the record layout under test is shared by every V1 card.
            CardImage image = Card(6, CardImage.Packet(0x0B, T0, log), new byte[0]);

            TherapySession session = Assert.Single(((VentilatorCDB)image.Read().CDB).ProfileSessions);

            Assert.Equal(TherapyModes.CPAP, session.TherapyMode);
            Assert.Equal(TimeSpan.FromSeconds(430), session.Duration);
            // The e-start's alarm and apnea events are stamped at 0, the session start, while
            // EvaluationStart carries its own 30 s offset. The second power-on re-sets the
            // unchanged CPAP, rise time and backup rate. The final power-on, with no setting
            // changed, yields only TherapyOn. TidalVolume checks out as 300 × 12 / 1000 = 3.6.
            Assert.Equal("MachineOn@0 TherapyOn@0 set CPAP@0=10 set RiseTime@0=1 set BackUpRate@0=8 "
                + "EvaluationStart@30 CircuitDisconnect@0 Apnea@0=7 "
                + "TherapyOn@170 set CPAP@170=10 set RiseTime@170=1 set BackUpRate@170=8 "
                + "CPAP@290=10 SmartcardAvgIntentionalLeak@290=10 SmartCardAvgExhaledTidalVolume@290=300 SmartcardPeakInsFlow@290=20 "
                + "PctTrigPresBreaths@290=0 BreathRate@290=12 TidalVolume@290=3.6 SmartcardRRatio@290=25 "
                + "MachineOff@305 TherapyOn@430", CardImage.Events(session));
        }

        [Fact]
        public void VersionOneLongTermLogGivesTrendSessionsAndQuestionnaires()
        {
            // Summary fields as (bit count, value). Breath rate 16, triggered breaths 70 and apnea
            // count 300 come through as they are. IPAP 14 + 4 gives 18, and EPAP 6 + 4 gives 10.
            // Peak flow 8 × 5 gives 40, leak 5 × 5 gives 25 and exhaled volume 50 × 10 gives 500.
            byte[] summary = CardImage.Bits(3, 0, 6, 16, 7, 70, 10, 300, 6, 14, 5, 6, 5, 8, 5, 5, 4, 10, 7, 35, 14, 0, 8, 50);
            // The header bytes ahead of the summary turn into the state and device events expected
            // at 93. They also give the session its 180 s duration.
            byte[] trend = CardImage.Packet(0x0C, T0, CardImage.Join(new byte[] { 0x20, 0x02, 0x00, 0x04, 0xFF }, summary));
            // A questionnaire packet, type 0x0D, an hour after the trend. A count of 5 is followed
            // by answers packed as nibbles, so 0x12 0x34 0x50 yields answers 1 to 5.
            byte[] questionnaire = CardImage.Packet(0x0D, T0 + 3600, 5, 0x12, 0x34, 0x50);
            // A trend packet with only a usage header and no summary still becomes a session. It
            // has a single event and no statistics, as the asserts at 89 and 90 show.
            byte[] usageOnly = CardImage.Packet(0x0C, T0 + 7200, 0x00, 0x02);  // the payload ends before the checksum
            // The profile log is empty, so every session here comes from the long-term log.
            CardImage image = Card(10, new byte[0], CardImage.Join(trend, questionnaire, usageOnly));

            VentilatorCDBv1 cdb = Assert.IsType<VentilatorCDBv1>(image.Read().CDB);

            Assert.Empty(cdb.ProfileSessions);
            // Trend sessions keep the packets' order: the full trend first, then the usage-only
            // packet.
            Assert.Equal(2, cdb.LongTermTrendSessions.Count);
            Assert.Equal("StateChangeBegin@60", CardImage.Events(cdb.LongTermTrendSessions[1]));
            Assert.Empty(cdb.LongTermTrendSessions[1].SessionStatistics);
            TherapySession session = cdb.LongTermTrendSessions[0];
            Assert.Equal(CardImage.Night, session.SessionStartTime);
            Assert.Equal("StateChangeComplete@60 DeviceChangeComplete@60 StateChangeBegin@180", CardImage.Events(session));
            Assert.Equal(TimeSpan.FromSeconds(180), session.Duration);
            Assert.Equal(TherapyModes.VSIMV, session.TherapyMode);
            VentilatorTrendSummary s = Assert.IsType<VentilatorTrendSummary>(Assert.Single(session.SessionStatistics));
            Assert.Equal(TherapyModes.VSIMV, s.TherapyMode);
            Assert.Equal(new uint[] { 16, 70, 300, 18, 10, 40, 25, 35, 500 },
                new[] { s.AvgBreathRate, s.AvgTrigBreath, s.ApneaCount, s.AvgIPAP, s.AvgEPAP, s.AvgPeakInsFlow, s.AvgLeak, s.AvgTiTotal, s.AvgExhaledTidal });

            FOSQData fosq = Assert.Single(cdb.Questionnaires.Questionnaires);
            Assert.Equal(CardImage.Night.AddHours(1), fosq.TimeStamp);
            Assert.Equal(new[] { "1=1", "2=2", "3=3", "4=4", "5=5" }, fosq.Questions.Select(q => q.QuestionNumber + "=" + q.Answer));
        }

        [Fact]
        public void VersionTwoCardGivesNineByteRecordsAndTrendSummaryTwo()
        {
            // Fields as (bit count, value), 0 filling the bits that are not read: blower on 10 s on; full profile; transition 59 40 s on; blank; transition 60 5 s on.
            byte[] profile = CardImage.Join(
                CardImage.Bits(6, 58, 3, 0, 5, 2, 5, 2, 5, 16, 3, 3, 6, 5, 5, 1, 5, 4, 13, 0, 16, 10),
                CardImage.Bits(6, 10, 5, 2, 5, 7, 8, 12, 5, 3, 7, 18, 6, 33, 7, 105, 7, 0x21, 6, 9, 1, 1, 2, 0, 1, 1, 6, 6),
                CardImage.Bits(6, 59, 7, 8, 5, 3, 6, 1, 32, 0, 16, 40),
                CardImage.Bits(6, 1, 66, 0),
                CardImage.Bits(6, 60, 50, 0, 16, 5));
            // V2 summary fields as (bit count, value). The 10-bit 75 becomes MinutesLargeLeak as a
            // TimeSpan of 75 minutes. The other asserted fields are each derived from these packed
            // values, some of them scaled.
            byte[] summary = CardImage.Bits(3, 0, 6, 14, 7, 55, 10, 12, 6, 10, 5, 3, 5, 9, 5, 7, 5, 13, 7, 20, 5, 12, 8, 0,
                8, 42, 5, 6, 5, 16, 7, 9, 7, 4, 5, 11, 5, 8, 10, 75, 8, 6, 8, 3, 6, 17, 6, 0);
            // A version 12 card uses the V2 long-term region at 23574 and packet type 0x0E for its
            // trend. The profile still uses packet type 0x0B.
            CardImage image = Card(12, CardImage.Packet(0x0B, T0, profile), CardImage.Packet(0x0E, T0 + 600, CardImage.Join(new byte[] { 0x60, 0x01, 0xFF }, summary)));

            VentilatorCDBv2 cdb = Assert.IsType<VentilatorCDBv2>(image.Read().CDB);

            Assert.Equal(InteractionTypes.SmartcardRead, cdb.ProfileSessions.InteractionType);
            TherapySession session = Assert.Single(cdb.ProfileSessions);
            Assert.Equal(TherapyModes.APAC, session.TherapyMode);
            // Clock trace: blower on at 10 and full profile at 130. Transition 59 lands 40 s after
            // that, at 170. The blank adds 120 s, giving 290, and the last transition adds 5 s,
            // giving 295.
            Assert.Equal(TimeSpan.FromSeconds(295), session.Duration);
            Assert.Equal("CompleteStartSequence@10 StartingBlower@10 set TriggerPressure@10=6 set MaxPressure@10=20 set MinEpap@10=3 "
                + "set MinPressure@10=5 set Ramp@10=5 set DhEpap@10=8 "
                + "IpapChange@130=14 EpapChange@130=6 PeakFlowRate@130=35 PeakMinuteVentilation@130=120 AverageLeak@130=15 "
                + "RespiratoryRate@130=18 PeakVolume@130=33 PositiveEvent@10=5 NoBreathAlarm@10 HighLeakAlarm@10 LowPressure@130=13 "
                + "AutoHumidifierOn@10 AutoHumidifierOff@70 NegativeEvent@10 UserComment@10 "
                + "StopPressingStartStopTwice@170 HighPressureAlarm@130 PositiveEvent@130=3 PositiveEvent@130 "
                + "StartingBlower@295 set TriggerPressure@295=6 set MaxPressure@295=20 set MinEpap@295=3 set MinPressure@295=5 set Ramp@295=5 "
                + "set DhEpap@295=8", CardImage.Events(session));

            TherapySession trend = Assert.Single(cdb.LongTermTrendSessions);
            // The V2 trend header 0x60 0x01 yields a single device event 30 s into the trend
            // session.
            Assert.Equal("DeviceChangeComplete@30", CardImage.Events(trend));
            Assert.Equal(TherapyModes.BIPAP_ASV, trend.TherapyMode);
            VentilatorTrendSummary2 s = Assert.IsType<VentilatorTrendSummary2>(Assert.Single(trend.SessionStatistics));
            Assert.Equal(TherapyModes.BIPAP_ASV, s.TherapyMode);
            Assert.Equal(new uint[] { 14, 55, 12, 14, 7, 45, 35, 20, 16, 420, 10, 20, 9, 4, 55, 40, 6, 3, 17 },
                new[] { s.AvgBreathRate, s.AvgTrigBreath, s.ApneaCount, s.AvgIPAP, s.AvgEPAP, s.AvgPeakInsFlow, s.AvgLeak, s.AvgTiTotal, s.AvgPeakIPAP,
                    s.AvgExhaledTidal, s.MinIPAPSetting, s.MaxIPAPSetting, s.PctNightInPeriodicBreathing, s.PctNightInCSR, s.MaxLeak, s.NinetyPctLeak,
                    s.ApneaIndex, s.HypopneaIndex, s.CSR });
            Assert.Equal(TimeSpan.FromMinutes(75), s.MinutesLargeLeak);

            // Only version-one cards get their minute ventilation worked out.
            PatientTherapyDeviceData ptd = image.Convert();
            // The V2 summary's AverageMinuteVent stays 0 after Convert. Sessions[1] is the trend
            // session that follows the profile session.
            Assert.Equal(0f, ((VentilatorTrendSummary2)ptd.Sessions[1].TherapyDeviceSummary).AverageMinuteVent);
        }

        [Fact]
        public void VersionThreeCardGivesEightByteRecordsAndTrendSummaryThree()
        {
            // Blower on 4 s on; full profile; transition 57 30 s on; blank; transition 60 10 s on; then the end marker.
            byte[] profile = CardImage.Join(
                CardImage.Bits(6, 58, 42, 0, 16, 4),
                CardImage.Bits(6, 2, 5, 8, 5, 1, 5, 6, 8, 0x21, 1, 1, 2, 0, 1, 1, 6, 12, 7, 40, 5, 3, 5, 9, 8, 1),
                CardImage.Bits(6, 57, 8, 8, 8, 1, 26, 0, 16, 30),
                CardImage.Bits(6, 3, 58, 0),
                CardImage.Bits(6, 60, 42, 0, 16, 10),
                new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 },  // end marker: nothing after it is read
                CardImage.Bits(6, 5, 58, 0));
            // V3 summary fields as (bit count, value). The 10-bit 33 becomes MinutesLargeLeak of
            // 33 minutes.
            byte[] summary = CardImage.Bits(3, 0, 2, 2, 5, 21, 5, 1, 5, 11, 5, 3, 5, 12, 5, 10, 7, 44, 7, 7, 7, 2,
                8, 5, 8, 6, 8, 7, 8, 1, 8, 2, 8, 3, 8, 4, 10, 33, 5, 6, 5, 9, 6, 17, 5, 8, 5, 4, 5, 6, 5, 5, 2, 0);
            // Version 14 is a V3 card: its profile packets are type 0x10, its trends type 0x11,
            // and its long-term log sits at the V2 start.
            CardImage image = Card(14, CardImage.Packet(0x10, T0, profile), CardImage.Packet(0x11, T0 + 900, CardImage.Join(new byte[] { 0xFF }, summary)));

            VentilatorCDBv3 cdb = Assert.IsType<VentilatorCDBv3>(image.Read().CDB);

            Assert.Equal(InteractionTypes.MaskOn, cdb.ProfileSessions.InteractionType);
            TherapySession session = Assert.Single(cdb.ProfileSessions);
            Assert.Equal(TherapyModes.VariableEpap, session.TherapyMode);
            // Clock trace: blower on at 4 and full profile at 124. Transition 57 lands 30 s after
            // that, at 154. The blank adds 120 s, giving 274, and the last transition adds 10 s,
            // giving 284. The record after the end marker adds nothing.
            Assert.Equal(TimeSpan.FromSeconds(284), session.Duration);
            Assert.Equal("BlowerOn@4 TransitionToVariable@4 "
                + "EpapMinimum@124=6 EpapMaximum@124=12 PsMinimum@124=5 PsMaximum@124=10 PatientOnTherapy@4 Apnea@4 "
                + "FlexPressureInhale@4 FlexPressureSupport@64 LeakRateAt95Pct@124=12 LeakRateAverage@124=40 BreathRate@124=15 "
                + "TidalVolume@124=9 ClearAirway@4 "
                + "TransitionToSpont@154 LargeLeak@124 ClearAirway@124 "
                + "TransitionToVariable@284", CardImage.Events(session));

            TherapySession trend = Assert.Single(cdb.LongTermTrendSessions);
            Assert.Equal(CardImage.Night.AddSeconds(900), trend.SessionStartTime);
            Assert.Equal(TherapyModes.VariableEpap, trend.TherapyMode);
            VentilatorTrendSummary3 s = Assert.IsType<VentilatorTrendSummary3>(Assert.Single(trend.SessionStatistics));
            Assert.Equal(TherapyModes.VariableEpap, s.TherapyMode);
            Assert.Equal(new float[] { 2, 25, 5, 15, 3, 12, 10, 44, 7, 2, 5, 6, 7, 1, 2, 3, 4, 30, 45, 17, 8, 8, 10, 5 },
                new[] { s.FlexSetting, s.MaxPressureSetting, s.MinEPAPSetting, s.MaxEPAPSetting, s.MinPressureSupportSetting, s.MaxPressureSupportSetting,
                    s.BreathRateSetting, s.PctPatientTriggeredBreaths, s.PctNightInVariableBreathing, s.PctNightInCSR, s.ClearAirwayApneaIndex,
                    s.ObstructedAirwayApneaIndex, s.HypopneaIndex, s.LargeLeakAHIndex, s.SevereSnoreIndex, s.FlowLimitationIndex, s.ObstructedBreathingIndex,
                    s.AverageLeak, s.NinetyPctLeak, s.AverageBreathRate, s.AverageMinuteVent, s.AverageEPAPPressure, s.NinetyPctEPAPPressure, s.AveragePressureSupport });
            Assert.Equal(TimeSpan.FromMinutes(33), s.MinutesLargeLeak);
        }

        [Fact]
        public void ConvertGivesTrendSummariesToTheirProfileSessionsAndMinuteVentilation()
        {
            // A V1 blower-on record followed by a full profile.
            byte[] profile = CardImage.Join(
                Seven(58UL << 50 | 1UL << 43 | 16UL << 37 | 6UL << 32),
                Seven(16UL << 50 | 6UL << 45 | 4UL << 40 | 50UL << 32 | 16UL << 14 | 20UL << 7));
            // One trend 5 s before the profile session (it gives that session its summary), one a day later (a session of its own).
            byte[] near = CardImage.Packet(0x0C, T0 - 5, CardImage.Join(new byte[] { 0xFF }, CardImage.Bits(3, 0, 6, 16, 38, 0, 4, 1, 21, 0, 8, 50)));
            // The later trend is a day later and stays a session of its own. Breath rate 20 and
            // exhaled volume 300 give 20 × 300 / 1000 = 6 for its minute ventilation, and its
            // header gives it 120 s.
            byte[] later = CardImage.Packet(0x0C, T0 + 86400, CardImage.Join(new byte[] { 0x20, 0x04, 0xFF }, CardImage.Bits(3, 0, 6, 20, 38, 0, 4, 1, 21, 0, 8, 30)));
            CardImage image = Card(10, CardImage.Packet(0x0B, T0, profile), CardImage.Join(near, later));

            PatientTherapyDeviceData ptd = image.Convert();

            Assert.Equal(InteractionTypes.VentilatorExtended, ptd.InteractionType);
            Assert.Equal(new[] { CardImage.Night, CardImage.Night.AddDays(1) }, ptd.Sessions.Select(s => s.SessionStartTime));
            VentilatorTrendSummary first = Assert.IsType<VentilatorTrendSummary>(Assert.Single(ptd.Sessions[0].SessionStatistics));
            Assert.Equal(16u, first.AvgBreathRate);
            Assert.Equal(8f, first.AverageMinuteVent);
            Assert.Equal(6f, ((VentilatorTrendSummary)ptd.Sessions[1].TherapyDeviceSummary).AverageMinuteVent);
            Assert.Equal(TimeSpan.FromSeconds(120), ptd.Sessions[1].Duration);
            // After Convert, all nine pressure and flow events of the profile session carry a 120
            // s duration.
            Assert.Equal(Enumerable.Repeat(120.0, 9),
                ptd.Sessions[0].EventLog.Where(e => e is PressureChangeEvent || e is FlowEvent).Select(e => e.Duration.TotalSeconds));
        }

        [Fact]
        public void ACopyTwoStandsInForABadCopyOne()
        {
            byte[] trend = CardImage.Packet(0x0C, T0 + 600, CardImage.Join(new byte[] { 0xFF }, CardImage.Bits(47, 0, 4, 1, 29, 0)));
            // The profile log holds a single V1 record and the long-term log a single trend, so
            // each log's output shows which control copy was used.
            CardImage image = Card(6, CardImage.Packet(0x0B, T0, Seven(10UL << 50)), trend);
            // Both copy 1s point at empty logs: the profile one has a bad checksum, the long-term one a valid flag of 0.
            image.WriteControlCopy(ProfileControl, ProfileStart - CardImage.CdbStart, ProfileStart - CardImage.CdbStart);
            // Bumping the checksum byte of copy 1 makes it disagree with the sum of that copy's
            // first five bytes.
            image.Data[ProfileControl + 5]++;
            image.WriteControlCopy(LongTermControl, V1LongTermStart - CardImage.CdbStart, V1LongTermStart - CardImage.CdbStart);
            // Clearing the valid flag and then recomputing the checksum leaves that flag as copy
            // 1's only defect.
            image.Data[LongTermControl] = 0;
            image.Data[LongTermControl + 5] = image.Sum(LongTermControl, 5);

            VentilatorCDB cdb = (VentilatorCDB)image.Read().CDB;

            // Reading the one profile session and the one trend session proves that copy 2 was
            // used for both logs.
            Assert.Equal(CardImage.Night, Assert.Single(cdb.ProfileSessions).SessionStartTime);
            Assert.Equal(CardImage.Night.AddMinutes(10), Assert.Single(cdb.LongTermTrendSessions).SessionStartTime);
        }

        [Theory]
        [InlineData(6, "span", "CDB block start & end does not match CDCB start & end")]
        [InlineData(10, "profile copies", "CDB - Checksum error")]
        [InlineData(12, "foreign packet", "CDB - Unexpected Event Type")]
        public void CardsItCannotTrustAreRefused(byte version, string fault, string message)
        {
            // Type 0x0B is a profile packet. Placing it in a version 12 long-term log is what
            // brings the unexpected-type error.
            byte[] longTerm = fault == "foreign packet" ? CardImage.Packet(0x0B, T0, CardImage.Bits(6, 1, 66, 0)) : new byte[0];
            CardImage image = Card(version, new byte[0], longTerm);
            if (fault == "span")
            {
                // Rewriting the CDCB to end one byte short of the card end makes the CDCB's range
                // disagree with the CDB block it describes.
                image.WriteCdcb(version, CardImage.CdbStart, CardImage.CardEnd - 1, true);
            }
            if (fault == "profile copies")
            {
                // Breaking the checksum of both profile control copies leaves no usable copy, so
                // Read has no copy to fall back on.
                image.Data[ProfileControl + 5]++;
                image.Data[ProfileControl + 11]++;
            }

            // Only the start of the message is compared, so any detail the reader appends after it
            // does not matter.
            Assert.StartsWith(message, Assert.Throws<InvalidSmartcardFormatException>(() => image.Read()).Message);
        }

        /// <summary>
        /// A card whose detail block points both control copies of each log at the log written from its region's start.
        /// </summary>
        private static CardImage Card(byte version, byte[] profileLog, byte[] longTermLog)
        {
            // The image spans from the CDB start to the card end, matching the CDCB range that the
            // span case then breaks.
            CardImage image = new CardImage(version, CardImage.CdbStart, CardImage.CardEnd);
            image.WriteLog(ProfileControl, ProfileStart, profileLog);
            // Versions 12 and up (V2 and V3) put the long-term log at 23574; V1 cards put it at
            // 0x6C00.
            image.WriteLog(LongTermControl, version >= 12 ? V2LongTermStart : V1LongTermStart, longTermLog);
            return image;
        }


        /// <summary>
        /// A V1 record: a 56-bit value, big-endian.
        /// </summary>
        private static byte[] Seven(ulong value)
        {
            // The 56-bit value goes out most significant byte first. Byte i is value shifted right
            // by 8 × (6 − i), so byte 0 takes bits 48 to 55 and byte 6 the lowest byte.
            byte[] bytes = new byte[7];
            for (int i = 0; i < 7; i++)
            {
                // The byte cast keeps only the low eight bits of each shift. Any bits above bit 55
                // are therefore dropped, as in Seven(0x0102), which gives 00 00 00 00 00 01 02.
                bytes[i] = (byte)(value >> (8 * (6 - i)));
            }
            return bytes;
        }
    }
}
