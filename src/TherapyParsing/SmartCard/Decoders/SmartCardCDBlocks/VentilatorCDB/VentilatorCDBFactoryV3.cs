/*
 * Decodes one ventilator smart card data block format: it builds the block object from parsed
 * sessions, turns a profile log into a TherapySession of timed events, and fills a trend summary
 * from a packed bit record. CreateProfileSession walks the log in 8-byte records and hands each to
 * ParseProfileRecord. ParseProfileRecord picks a full-profile, blower-on or transition decoder
 * from the low six bits of the first byte. The decoders share the expectBlankData field. A
 * transition to spontaneous or timed mode sets it, and while it is set full-profile records only
 * advance the session clock; a blower-on record or a transition to variable mode clears it.
 */
using System;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.Base;
using Encore.Logger;
using Encore.Utilities;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.VentilatorCDB
{
    internal class VentilatorCDBFactoryV3 : VentilatorCDBFactory
    {
        /// <summary>
        /// Written by ParseTransition and ParseBlowerOn and read by ParseFullProfile;
        /// CreateProfileSession does not reset it, so a new log starts with whatever value the last
        /// record of the previous log left.
        /// </summary>
        private bool expectBlankData;

        /// <summary>
        /// Rejects any version other than VentilatorV3 before setting state, then sets the block
        /// boundaries and the two bit-to-event maps used when patient flags are decoded.
        /// </summary>
        public VentilatorCDBFactoryV3(uint cdbVersion)
        {
            if (cdbVersion != CardDataBlockVersion.VentilatorV3)
            {
                throw new InvalidSmartcardFormatException("Invalid CDB Version.  Expected version 14");
            }
            // The two ranges are contiguous: the pdb range ends at 23573 and the fcb range starts
            // at 23574.
            this.pdbLoBoundary = 204;
            this.pdbHiBoundary = 23573;

            this.fcbLoBoundary = 23574;
            this.fcbHiBoundary = 32767;
            this.cdbVersion = cdbVersion;
            interactionType = InteractionTypes.MaskOn;

            // Keys are single-bit masks, one per bit of the 8-bit patient event field; for
            // example, a field value of 40 combines the keys 8 and 32.
            patientEventDict.Add(1, TherapyEventType.PatientOnTherapy);
            patientEventDict.Add(2, TherapyEventType.HighPressure);
            patientEventDict.Add(4, TherapyEventType.PatientAssistNightly);
            patientEventDict.Add(8, TherapyEventType.LargeLeak);
            patientEventDict.Add(16, TherapyEventType.Hypoventilation);
            patientEventDict.Add(32, TherapyEventType.Apnea);
            patientEventDict.Add(64, TherapyEventType.FlowLimitation);
            patientEventDict.Add(128, TherapyEventType.TreatableEvent);

            // Only bit 1 of the auxiliary byte has an entry.
            auxiliaryPatientEventDict.Add(1, TherapyEventType.ClearAirway);
        }

        public override RawSessions.EventCodes TrendEventCode
        {
            get
            {
                return RawSessions.EventCodes.SeventeenthAAEventCodeVentilator3;
            }
        }

        public override RawSessions.EventCodes ProfileEventCode
        {
            get
            {
                return RawSessions.EventCodes.SixteenthAAEventCodeVentilator3;
            }
        }

        public override RawSessions.EventCodes FosqEventCode
        {
            get
            {
                return RawSessions.EventCodes.ThresholdCodeVentilator3;
            }
        }

        /// <summary>
        /// Packages already-parsed sessions into a VentilatorCDBv3; the cdbVersion argument is
        /// passed on as given and is not compared with the one checked in the constructor.
        /// </summary>
        public override CardDataBlock Create(uint cdbVersion, TherapySessions profileSessions,
            TherapySessions longTermTrendSessions, QuestionnairesData fosqQuestionnaires,
            RawSessions invalidProfileSessions, RawSessions invalidTrendSessions)
        {
            return new VentilatorCDBv3(cdbVersion, profileSessions, longTermTrendSessions, fosqQuestionnaires,
                invalidProfileSessions, invalidTrendSessions);
        }

        protected override TherapySession CreateProfileSession(RawSession rawSession)
        {
            TherapySession profileSession = null;
            // An empty log is a format error, not an empty session.
            if (rawSession.IsEmpty)
            {
                throw new InvalidSmartcardFormatException("CDB: Profile Log Empty");
            }

            DateTime date;
            try
            {
                // A timestamp that the conversion rejects with ArgumentOutOfRangeException is
                // rethrown as a format error, with the original kept as the inner exception.
                date = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);
                profileSession = new TherapySession(date);
                profileSession.DataSource = ParsingDeviceDataSource;

                // For SmartCards CDB version 14, we determine the therapy mode when we process the profile
                // log records
                profileSession.TherapyMode = TherapyModes.VariableEpap;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", ex);
            }

            // Seven 0xFF bytes (56 set bits) at the start of a record mark the end of the used
            // log; the loop also ends when get8Byte can no longer read a full record.
            const ulong emptyProfileMarker = 0xFFFFFFFFFFFFFF;
            int index = 0;
            ulong emptyProfileTimeMarker;
            RawSession nextRecord;

            UniqueSettingsEventLogic uniqueEventsLogic = new UniqueSettingsEventLogic();

            while (rawSession.get8Byte(index, out nextRecord))
            {
                // Record order matters: each decoder dates its events from LastEventRelativeTime
                // as left by earlier records, and a flag set by one record governs how later ones
                // are read.
                ParseProfileRecord(profileSession, nextRecord, uniqueEventsLogic);
                index += 8;

                // The marker is tested at the next record's position, after index has moved past
                // the current one; if get7Byte fails, the loop continues and get8Byte decides.
                if (rawSession.get7Byte(index, out emptyProfileTimeMarker) &&
                    emptyProfileTimeMarker == emptyProfileMarker)
                {
                    break;
                }
            }

            // The session length is the relative time reached by the final record.
            profileSession.Duration = profileSession.LastEventRelativeTime;

            return profileSession;
        }

        private void ParseProfileRecord(TherapySession profileSession, RawSession prof, UniqueSettingsEventLogic settingsLogic)
        {
            // Codes 0–31 are full profiles and 58 is blower-on; every other code from 32 to 63
            // goes to ParseTransition.
            if (IsFullProfile(prof))
            {
                ParseFullProfile(profileSession,prof);
            }
            else if (IsBlowerOn(prof))
            {
                ParseBlowerOn(profileSession, prof);
            }
            else
            {
                ParseTransition(profileSession, prof, settingsLogic);
            }
        }

        private void ParseFullProfile(TherapySession session, RawSession rs)
        {
            // calculate event time
            TimeSpan thisTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, 120);
            // Each full-profile record covers a fixed 120-second step; in spontaneous or timed
            // mode its data is skipped and only the clock moves forward.
            if (expectBlankData)
            {
                session.LastEventRelativeTime = thisTime;
                return;
            }

            //EPAP Pressure Setting   7 bytes = 6 b0-5
            float epap = rs.extractBits(0, 0, 6) + 4;
            // The six-bit field is the same one used as the record-type code, so full profiles
            // carry only raw values 0–31, giving 4–35; for example, raw 6 gives 10.
            PressureChangeEvent ventPressSet = new PressureChangeEvent(PressureChangeEventType.EpapMinimum, thisTime, epap);
            session.AddEvent(ventPressSet);

            //IPAP Pressure Setting b6-7
            float ipap = rs.extractBits(0, 6, 5) + 4;
            // Five bits starting at byte 0, bit 6, offset by 4 like the field above and stored as
            // the EPAP maximum.
            PressureChangeEvent ventPressSetMax = new PressureChangeEvent(PressureChangeEventType.EpapMaximum, thisTime, ipap);
            session.AddEvent(ventPressSetMax);

            //Pressure Support Minimum Setting 8 bytes
            float psMin = rs.extractBits(1, 3, 5) + 4;
            FlowEvent psSetMin = new FlowEvent(FlowEventType.PsMinimum, thisTime, psMin);
            session.AddEvent(psSetMin);

            //Pressure Support Maximum Setting
            float psMax = rs.extractBits(2, 0, 5) + 4;
            FlowEvent psSetMax = new FlowEvent(FlowEventType.PsMaximum, thisTime, psMax);
            session.AddEvent(psSetMax);

            //Patient Event bits
            uint patientEventBits = rs.extractBits(2, 5, 8);
            // The 120-second span matches the record's fixed step.
            MapPatientEventFlags(patientEventBits, session, TimeSpan.FromSeconds(120));

            //FlexEPAPUp bit 8
            uint flexUpBit = rs.extractBits(3, 5, 1);
            if (flexUpBit > 0)
            {
                // Flex flags are dated back from the record time: the "up" flags by 120 seconds
                // and the "down" flags by 60. A record ending at 600 s therefore yields events at
                // 480 s and 540 s.
                TherapyEvent flexEvent = new TherapyEvent(TherapyEventType.FlexPressureInhale, thisTime - TimeSpan.FromSeconds(120));
                session.AddEvent(flexEvent);
            }
            //FlexEPAPDn bit 9
            uint flexDownBit = rs.extractBits(3, 6, 1);
            if (flexDownBit > 0)
            {
                TherapyEvent flexEvent = new TherapyEvent(TherapyEventType.FlexPressureInhale, thisTime - TimeSpan.FromSeconds(60));
                session.AddEvent(flexEvent);
            }
            //FlexPSUp bit 10
            uint flexPsUpBit = rs.extractBits(3, 7, 1);
            if (flexPsUpBit > 0)
            {
                TherapyEvent flexEvent = new TherapyEvent(TherapyEventType.FlexPressureSupport, thisTime - TimeSpan.FromSeconds(120));
                session.AddEvent(flexEvent);
            }
            //FlexPSDn bit 11
            uint flexPsDn = rs.extractBits(4, 0, 1);
            if (flexPsDn > 0)
            {
                TherapyEvent flexEvent = new TherapyEvent(TherapyEventType.FlexPressureSupport, thisTime - TimeSpan.FromSeconds(60));
                session.AddEvent(flexEvent);
            }

            //MaskCurrentLeak 
            uint leakRate = rs.extractBits(4, 1, 6);
            // The leak fields are stored as raw counts, without the offset or scale applied to the
            // pressure and breath-rate fields.
            FlowEvent leakRateAtEvent = new FlowEvent(FlowEventType.LeakRateAt95Pct, thisTime, leakRate);
            session.AddEvent(leakRateAtEvent);
            //LeakRateCurrent
            uint maskSeal = rs.extractBits(4, 7, 7);
            FlowEvent maskSealEvent = new FlowEvent(FlowEventType.LeakRateAverage, thisTime, maskSeal);
            session.AddEvent(maskSealEvent);


            //BreathRate
            //To decode: Breath rate is transmitted in the 5 bits after removing the LSb.
            //Each count represents a 5-bpm interval. Range = 0-160 bpm.
            uint breathRate = rs.extractBits(5, 6, 5) * 5;
            // For example, a raw count of 7 gives 35 bpm; the largest five-bit count, 31, gives
            // 155.
            FlowEvent breathRateEvent = new FlowEvent(FlowEventType.BreathRate, thisTime, breathRate);
            session.AddEvent(breathRateEvent);

            //TidalVolume
            uint actualTidalVol = rs.extractBits(6, 3, 5);
            FlowEvent tidalVolEvent = new FlowEvent(FlowEventType.TidalVolume, thisTime, actualTidalVol);
            session.AddEvent(tidalVolEvent);

            //Auxiliary Patient Event bits
            uint auxEventBits = rs.extractBits(7, 0, 8);

            // Auxiliary flags use the same 120-second span as the main patient flags.
            MapAuxiliaryPatientEventFlags(auxEventBits, session, TimeSpan.FromSeconds(120));
        }

        private void ParseTransition(TherapySession session, RawSession rs, UniqueSettingsEventLogic settingsLogic)
        {
            // The 16-bit field at byte 6 is the interval since the previous record, up to 65535.
            // The same value is used below as the span, in seconds, for this record's patient
            // flags.
            uint timeInterval = rs.extractBits(6, 0, 16);
            TimeSpan thisTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, timeInterval);

            StateChangeEventType eventType = StateChangeEventType.Max;
            uint therapyModeBit = rs.extractBits(0, 0, 6);
            // Only codes 57, 59 and 60 produce an event; any other code returns with no event, no
            // flags read and no change to expectBlankData.
            switch (therapyModeBit)
            {
                case 57:
                    eventType = StateChangeEventType.TransitionToSpont;
                    // Spontaneous and timed modes suppress the following full-profile data until a
                    // variable transition or a blower-on clears the flag.
                    expectBlankData = true;
                    break;
                case 59:
                    eventType = StateChangeEventType.TransitionToTimed;
                    expectBlankData = true;
                    break;
                case 60:
                    eventType = StateChangeEventType.TransitionToVariable;
                    expectBlankData = false;
                    break;
                default:
                    return;
            }

            StateChangeEvent transitionEvent = new StateChangeEvent(eventType, thisTime);
            session.AddEvent(transitionEvent);

            if (eventType == StateChangeEventType.TransitionToVariable)
            {
                // Only a return to variable mode passes the transition time to the settings logic
                // shared across the whole log.
                settingsLogic.AddSettingsToSession(session, thisTime);
            }

            // In transition records the patient flags start at byte 0, bit 6, and the auxiliary
            // flags at byte 1, bit 6. Both use the record's own interval as their span rather than
            // 120 seconds.
            uint patientEventBits = rs.extractBits(0, 6, 8);
            MapPatientEventFlags(patientEventBits, session, TimeSpan.FromSeconds(timeInterval));

            uint auxEventBit = rs.extractBits(1, 6, 8);
            MapAuxiliaryPatientEventFlags(auxEventBit, session, TimeSpan.FromSeconds(timeInterval));
        }

        private void ParseBlowerOn(TherapySession session, RawSession rs)
        {
            // Cleared first, so that full-profile records after the blower starts are decoded.
            expectBlankData = false;
            uint timeInterval = rs.extractBits(6, 0, 16);
            TimeSpan thisTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, timeInterval);

            StateChangeEventType eventType = StateChangeEventType.BlowerOn;

            StateChangeEvent transitionEvent = new StateChangeEvent(eventType, thisTime);
            session.AddEvent(transitionEvent);            
            // A blower-on record also starts variable mode at the same time, with no separate
            // transition record.
            StateChangeEvent startOfSession = new StateChangeEvent(StateChangeEventType.TransitionToVariable, thisTime);
            session.AddEvent(startOfSession); 
        }

        static private bool IsFullProfile(RawSession rs)
        {
            uint opmbits = rs.extractBits(0, 0, 6);
            // The lower bound always holds for an unsigned value, so this accepts codes 0x00–0x1F
            // (0–31).
            if ((opmbits >= 0x00) && (opmbits <= 0x1F))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        static private bool IsBlowerOn(RawSession rs)
        {
            uint opmbits = rs.extractBits(0, 0, 6);
            // 0x3A is 58, which lies between the transition codes 57 and 59.
            if (opmbits == 0x3A)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Reads consecutive bit fields from index, with start as a running bit offset that grows
        /// by each field's width, so the fields span 158 bits. The session's therapy mode is fixed
        /// to variable EPAP.
        /// </summary>
        protected override void ParseTrendSummary(RawSession rawSession, int index, TherapySession trendSession)
        {
            int start = 0;
            int bitCount = 3;

            VentilatorTrendSummary3 trendSummary = new VentilatorTrendSummary3(TherapyModes.VariableEpap);
            trendSession.TherapyMode = TherapyModes.VariableEpap;
            // The first 3 bits are skipped without being read.
            start += bitCount;
            
            bitCount = 2;
            trendSummary.FlexSetting = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            // Pressure fields add 4 to the raw value, so raw 0–31 maps to 4–35; the
            // pressure-support and breath-rate settings below are stored raw.
            trendSummary.MaxPressureSetting = 4 + rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.MinEPAPSetting = 4 + rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.MaxEPAPSetting = 4 + rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.MinPressureSupportSetting = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.MaxPressureSupportSetting = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.BreathRateSetting = rawSession.extractBits(index, start, bitCount);
            start += bitCount;

            bitCount = 7;
            trendSummary.PctPatientTriggeredBreaths = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 7;
            trendSummary.PctNightInVariableBreathing = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 7;
            trendSummary.PctNightInCSR = rawSession.extractBits(index, start, bitCount);
            start += bitCount;

            bitCount = 8;
            trendSummary.ClearAirwayApneaIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 8;
            trendSummary.ObstructedAirwayApneaIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 8;
            trendSummary.HypopneaIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 8;
            trendSummary.LargeLeakAHIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 8;
            trendSummary.SevereSnoreIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 8;
            trendSummary.FlowLimitationIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 8;
            trendSummary.ObstructedBreathingIndex = rawSession.extractBits(index, start, bitCount);
            start += bitCount;

            bitCount = 10;
            uint minutesOverLL = rawSession.extractBits(index, start, bitCount);
            // Ten bits allow up to 1023 minutes.
            trendSummary.MinutesLargeLeak = TimeSpan.FromMinutes(minutesOverLL);
            start += bitCount;
            
            bitCount = 5;
            // The leak fields count in steps of 5, so raw 9 gives 45 and the five-bit maximum of
            // 31 gives 155.
            trendSummary.AverageLeak = 5 * rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.NinetyPctLeak = 5 * rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 6;
            trendSummary.AverageBreathRate = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.AverageMinuteVent = rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            // Uses the same +4 offset as the pressure settings.
            trendSummary.AverageEPAPPressure = 4 + rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            trendSummary.NinetyPctEPAPPressure = 4 + rawSession.extractBits(index, start, bitCount);
            start += bitCount;
            
            bitCount = 5;
            // This is the last field, so start is not advanced.
            trendSummary.AveragePressureSupport = rawSession.extractBits(index, start, bitCount);

            trendSession.AddStatistics(trendSummary);
        }

        protected override DeviceDataSource ParsingDeviceDataSource
        {
            // CreateProfileSession assigns this value to the DataSource of each profile session it
            // builds.
            get { return DeviceDataSource.SmartCardV3Vent; }
        }
    }
}
