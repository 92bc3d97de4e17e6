/*
 * Decodes ventilator smart-card data blocks for two card versions into therapy sessions,
 * statistics and events, and builds a VentilatorCDBv1 container from the results. The constructor
 * fixes the version, the memory boundaries, the alarm-bit map and the interaction type, and throws
 * for any other version. Trend records are read field by field from bit 3 to bit 79 into a
 * VentilatorTrendSummary. Profile logs are walked in 7-byte records. Each record is routed by its
 * 6-bit type field to full-profile, blower-on or transition parsing, which add events to one
 * session and share the expectBlankData flag and one UniqueSettingsEventLogic. Bit positions come
 * from the static shift and mask properties at the end.
 */
#region REFERENCES

using System;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.Base;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Encore.Utilities;

#endregion

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.VentilatorCDB
{
    internal class VentilatorCDBFactoryV1 : VentilatorCDBFactory
    {
        /// <summary>
        /// Set by transition and blower-on records and read by full-profile records. It is true
        /// after a type-57 or type-59 transition, so the full records that follow only move the
        /// clock forward. It is false after a type-60 transition or a blower-on record. It lives on
        /// the factory rather than the session, and CreateProfileSession does not reset it, so its
        /// value carries over from one parsed record, or session, to the next.
        /// </summary>
        private bool expectBlankData;

        #region Constructors

        // The card format version is stored with this factory.
        //
        public VentilatorCDBFactoryV1(uint cdbVersion)
        {
            // Stored so that ParsingDeviceDataSource can later map the same version to a data
            // source.
            this.cdbVersion = cdbVersion;
            // The two ranges are contiguous: 0x6BFF ends the first, 0x6C00 starts the second, and
            // 0x7FFF closes it.
            pdbLoBoundary = 0xCC; //204;
            pdbHiBoundary = 0x6BFF; //27647;
            fcbLoBoundary = 0x6C00; //27648;
            fcbHiBoundary = 0x7FFF; //32767;

            // Keys are single-bit flags within the 7-bit alarm fields (mask 0x7F) of full and
            // transition records. These four meanings are the same for both versions.
            patientAlarmDict.Add(1, TherapyEventType.Apnea);
            patientAlarmDict.Add(2, TherapyEventType.CircuitDisconnect);
            patientAlarmDict.Add(4, TherapyEventType.DefectiveSensor);
            patientAlarmDict.Add(32, TherapyEventType.BatteryLow);

            // Flags 8 and 16 map to different events per version, and flag 64 is mapped only for
            // Ventilator2. Any other version stops construction with an exception.
            switch (this.cdbVersion)
            {
                case CardDataBlockVersion.Ventilator:
                    interactionType = InteractionTypes.CMSEven20Extended;
                    patientAlarmDict.Add(8, TherapyEventType.HighPressure);
                    patientAlarmDict.Add(16, TherapyEventType.LowPressure);
                    break;
                case CardDataBlockVersion.Ventilator2:
                    interactionType = InteractionTypes.VentilatorExtended;
                    patientAlarmDict.Add(8, TherapyEventType.Hypopnea);
                    patientAlarmDict.Add(16, TherapyEventType.Leak);
                    patientAlarmDict.Add(64, TherapyEventType.Speed);
                    break;
                default:
                    throw new InvalidSmartcardFormatException("Unrecognized device data source format");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The three event codes returned here are fixed for this class and do not depend on
        /// cdbVersion.
        /// </summary>
        public override RawSessions.EventCodes TrendEventCode
        {
            get { return RawSessions.EventCodes.LongtermTrend; }
        }

        public override RawSessions.EventCodes ProfileEventCode
        {
            get { return RawSessions.EventCodes.Profile; }
        }

        public override RawSessions.EventCodes FosqEventCode
        {
            get { return RawSessions.EventCodes.FunctionalOutcomesOfSleepQuestionnaire; }
        }

        #endregion

        public override CardDataBlock Create(uint cdbVersion, TherapySessions profileSessions, TherapySessions longTermTrendSessions,
            QuestionnairesData fosqQuestionnaires,
            RawSessions invalidProfileSessions, RawSessions invalidTrendSessions)
        {
            // Passes the cdbVersion argument, not the field stored by the constructor, to the new
            // container.
            return new VentilatorCDBv1(cdbVersion, profileSessions, longTermTrendSessions, fosqQuestionnaires, invalidProfileSessions, invalidTrendSessions);
        }

        protected override void ParseTrendSummary(RawSession rawSession, int index, TherapySession trendSession)
        {
            // Each field adds the previous range to shift before reading, so starting with range 3
            // makes the first read begin at bit 3 and skips bits 0-2. The bit comments in this
            // method count from 0, unlike the profile field comments.
            int shift = 0;
            int range = 3;

            // Built with the session's current mode. Both the session's mode and the statistics'
            // mode are replaced by the mode decoded at bit 47 further down.
            VentilatorTrendSummary statistics = new VentilatorTrendSummary(trendSession.TherapyMode);

            // bit 003-008 : AvgBreathRate (6 bits)
            shift += range;
            range = 6;
            statistics.AvgBreathRate = rawSession.extractBits(index, shift, range);

            // bit 009-015 : AvgTriggeredBreath (7 bits)
            shift += range;
            range = 7;
            statistics.AvgTrigBreath = rawSession.extractBits(index, shift, range);

            // bit 016-025 : Apnea Count (10 bits)
            shift += range;
            range = 10;
            statistics.ApneaCount = rawSession.extractBits(index, shift, range);

            // The branch uses the session mode as it stands before this record's mode field at bit
            // 47 is read. In CPAP mode the 6-bit slot is read as AvgCPAP, and the 5-bit EPAP slot
            // is skipped by setting range to 5 without reading. Either way shift reaches 37 for
            // the fields that follow.
            if (trendSession.IsSessionCPaPMode)
            {
                shift += range;
                range = 6;
                // Pressures are stored with an offset of 4: raw 10 gives 14.
                statistics.AvgCPAP = rawSession.extractBits(index, shift, range) + 4;

                shift += range;
                range = 5;
            }
            else
            {
                // bit 026-031 : Avg Ipap Pressure
                shift += range;
                range = 6;
                statistics.AvgIPAP = rawSession.extractBits(index, shift, range) + 4;

                // bit 032-036 : Avg Epap Pressure
                shift += range;
                range = 5;
                statistics.AvgEPAP = rawSession.extractBits(index, shift, range) + 4;
            }

            // bit 037-041 : AvgPeakInsFlow (per 5ml/sec)
            shift += range;
            range = 5;
            // Stored in steps of 5: raw 8 gives 40, and the 5-bit field caps the result at 155.
            statistics.AvgPeakInsFlow = rawSession.extractBits(index, shift, range) * 5;

            // bit 042-046 : Estimated Avg Leak
            shift += range;
            range = 5;
            statistics.AvgLeak = rawSession.extractBits(index, shift, range) * 5;

            // bit 047-050 : Device Mode
            shift += range;
            range = 4;
            uint dataValue = rawSession.extractBits(index, shift, range);
            // The 4-bit code updates the session's mode as well as the statistics, so any later
            // reader of trendSession.TherapyMode sees this record's mode.
            TherapyModes deviceMode = GetDeviceMode(dataValue);
            trendSession.TherapyMode = deviceMode;
            statistics.TherapyMode = deviceMode;

            // bit 051-057 : Avg Ti duration (7 bits)
            shift += range;
            range = 7;
            statistics.AvgTiTotal = rawSession.extractBits(index, shift, range);

            // bit 058-071: spare (14 bits)
            shift += range;
            // Nothing is read for the 14 spare bits; setting the range only moves shift on to 72.
            range = 14;

            // bit 072-079: Exhaled Tidal volume, per 10 ml
            shift += range;
            range = 8;
            // Stored per 10 ml: raw 45 gives 450, and the 8 bits cap it at 2550.
            statistics.AvgExhaledTidal = 10 * rawSession.extractBits(index, shift, range);

            trendSession.AddStatistics(statistics);
        }

        /// <summary>
        /// Routes one 7-byte record by its 6-bit type at bits 50-55. Types 0-56 are full profiles
        /// and 58 is blower-on. Every other value (57 and 59-63) goes to ParseTransition, which
        /// acts only on 57, 59 and 60.
        /// </summary>
        private void ParseProfileRecord(TherapySession profileSession, ulong val, UniqueSettingsEventLogic settingsLogic)
        {
            if (IsFullProfile(val))
            {
                ParseFullProfile(profileSession, val);
            }
            else if (IsBlowerOn(val))
            {
                ParseBlowerOn(profileSession, val, settingsLogic);
            }
            else
            {
                ParseTransition(profileSession, val, settingsLogic);
            }
        }

        protected override TherapySession CreateProfileSession(RawSession rawSession)
        {
            TherapySession profileSession = null;

            // An empty log is treated as a format error, not as an empty session.
            if (rawSession.IsEmpty)
            {
                throw new InvalidSmartcardFormatException("CDB: Profile Log Empty");
            }

            DateTime date;
            // An out-of-range timestamp is rethrown as a format error, with the original exception
            // kept as the inner exception.
            try
            {
                date = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);
                profileSession = new TherapySession(date);
                profileSession.DataSource = ParsingDeviceDataSource;
            }
            catch (ArgumentOutOfRangeException aoore)
            {
                throw new InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", aoore);
            }

            // The loop stops at the first record equal to this value, or when get7Byte reports no
            // more data, whichever comes first. The marker record itself is not parsed.
            uint eofMarker = 0x255;

            ulong val = 0;
            int index = 0;
            // One settings tracker serves the whole log. ParseSettingsChange receives it for
            // blower-on settings, and TherapyOn transitions call AddSettingsToSession on it.
            UniqueSettingsEventLogic profileUniqueSettingsEventLogic = new UniqueSettingsEventLogic();

            // Records are 7 bytes wide, so index steps 0, 7, 14 and so on, and each record is read
            // into a 64-bit value before dispatch.
            for (; rawSession.get7Byte(index, out val) && val != eofMarker; index += 7)
            {
                ParseProfileRecord(profileSession, val, profileUniqueSettingsEventLogic);
            }

            // Duration is the relative time of the last event reached, including time advanced by
            // blank full-profile records.
            profileSession.Duration = profileSession.LastEventRelativeTime;
            return profileSession;
        }

        #region Full Profile/Transition/Blower On Record Parsing

        private void ParseFullProfile(TherapySession session, ulong val)
        {
            // Each full record covers 2 minutes. delta is computed from the last event time and
            // 120 seconds, and the Ti event below treats it as the end of the interval by stepping
            // back 120 seconds.
            TimeSpan delta = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, 120 /* 2 mins in secs */);

            // if blank data is to follow, only advance the relative time and return...
            if (expectBlankData)
            {
                session.LastEventRelativeTime = delta;
                return;
            }

            // IPAP
            float valueIPAP = ((uint)(val >> FullIpapShift) & FullIpapMask) + 4;
            // The IPAP field shares bits 50-55 with the record type, so in a full record it holds
            // 0-56 and decodes to 4-60. It is recorded only outside CPAP mode.
            if (!session.IsSessionCPaPMode)
            {
                PressureChangeEvent pressureEventIPAP = new PressureChangeEvent(PressureChangeEventType.IPAP, delta, valueIPAP);
                session.AddEvent(pressureEventIPAP);
            }

            // EPAP/CPAP
            float valueEPAP = ((uint)(val >> FullEpapShift) & FullEpapMask) + 4;
            // The same 5-bit field is labelled CPAP or EPAP according to the session mode: raw 6
            // gives 10.
            PressureChangeEvent pressureEventEPAP = null;

            if (session.IsSessionCPaPMode)
            {
                pressureEventEPAP = new PressureChangeEvent(PressureChangeEventType.CPAP, delta, valueEPAP);
            }
            else
            {
                pressureEventEPAP = new PressureChangeEvent(PressureChangeEventType.EPAP, delta, valueEPAP);
            }
            session.AddEvent(pressureEventEPAP);

            // Leak
            short valueLeak = (short)((((uint)(val >> FullLeakShift) & FullLeakMask)) * 5);
            // Leak uses steps of 5 and exhaled tidal volume uses steps of 10. Their largest
            // values, 155 and 2550, fit in a short.
            FlowEvent leakEvent = new FlowEvent(FlowEventType.SmartcardAvgIntentionalLeak, delta, valueLeak);
            session.AddEvent(leakEvent);

            // ExTid
            short valueExTidVol = (short)((((uint)(val >> FullExTidShift) & FullExTidMask)) * 10);
            FlowEvent exTidVolEvent = new FlowEvent(FlowEventType.SmartCardAvgExhaledTidalVolume, delta, valueExTidVol);
            session.AddEvent(exTidVolEvent);

            // Peak Flow
            short valuePeakInsFlow = (short)((((uint)(val >> FullPeakInsFlowShift) & FullPeakInsFlowMask)) * 5);
            FlowEvent peakInsFlowEvetn = new FlowEvent(FlowEventType.SmartcardPeakInsFlow, delta, valuePeakInsFlow);
            session.AddEvent(peakInsFlowEvetn);

            // TrigPct
            short valueTrigPct = (short)(((uint)(val >> FullPctTrigBreathShift) & FullPctTrigBreathMask));
            FlowEvent trigPctEvetn = new FlowEvent(FlowEventType.PctTrigPresBreaths, delta, valueTrigPct);
            session.AddEvent(trigPctEvetn);

            // Breath Rate
            short valueBreathRate = (short)(((uint)(val >> FullBreathRateShift)) & FullBreathRateMask);
            FlowEvent breathRateEvent = new FlowEvent(FlowEventType.BreathRate, delta, valueBreathRate);
            session.AddEvent(breathRateEvent);

            //Minute Ventilation
            float valueTidVol = valueExTidVol * valueBreathRate / 1000f;
            // Minute ventilation is exhaled volume times breath rate divided by 1000: 450 and 15
            // give 6750 / 1000 = 6.75. It is stored under the TidalVolume event type.
            FlowEvent tidalvolumeEvent = new FlowEvent(FlowEventType.TidalVolume, delta, valueTidVol);
            session.AddEvent(tidalvolumeEvent);

            // Insp/Expiratory
            float valueInsExpiratory = ((uint)(val >> FullTiApneaShift) & FullTiApneaMask);
            // The 7-bit field holds one of two kinds of value. Values 101-127 are a Ti of the
            // value minus 100, so raw 108 gives 8. Values up to 100 are stored unchanged as the
            // ratio flow event.
            if (valueInsExpiratory >= 101)
            {
                valueInsExpiratory -= 100;
                // Ti is recorded as a therapy event at the start of the 2 minute interval
                TherapyEvent InspiratoryTimeEvent = new TherapyEvent(TherapyEventType.Ti, delta - TimeSpan.FromSeconds(120), valueInsExpiratory);
                // Added through AddWithoutAdjustingRelativeTime because its time lies 120 seconds
                // before delta.
                session.AddWithoutAdjustingRelativeTime(InspiratoryTimeEvent);
            }
            else
            {
                FlowEvent expiratoryTimeEvent = new FlowEvent(FlowEventType.SmartcardRRatio, delta, valueInsExpiratory);
                session.AddEvent(expiratoryTimeEvent);
            }

            // Alarm(s)
            uint valueAlarm = (uint)(val >> FullPatientAlarmShift) & FullPatientAlarmMask;
            // Alarm bits are mapped through patientAlarmDict, with the 2-minute interval length
            // passed along.
            MapPatientAlarmFlags(valueAlarm, session, TimeSpan.FromSeconds(120));
        }

        private void ParseTransition(TherapySession session, ulong val, UniqueSettingsEventLogic settingsLogic)
        {
            // The low 12 bits give the offset in seconds from the last event, from 0 to 4095.
            uint valueTransition = (uint)(val & TRANSITION_TyMask); // value stored in bits 001-012
            TimeSpan timeSpan = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, valueTransition);

            StateChangeEventType eventType = StateChangeEventType.Invalid;
            // Unlike the dispatch tests, the type here is taken from the shift alone, without
            // applying FullProfileMask.
            switch ((uint)(val >> FullProfileShift))
            {
                case 57: //blank data preceding
                    eventType = StateChangeEventType.EvaluationStart; //e-Start
                    expectBlankData = true;
                    break;
                case 59: //blank data preceding
                    eventType = StateChangeEventType.MachineOff; //PwrOff
                    expectBlankData = true;
                    break;
                case 60: //valid data
                    eventType = StateChangeEventType.TherapyOn; //PwrOn
                    expectBlankData = false;
                    break;
                default: //unkown events
                    // Unknown types return before anything is added, so neither the alarms, the
                    // session time nor expectBlankData change.
                    return;
            }

            StateChangeEvent stateChangeEvent = new StateChangeEvent(eventType, timeSpan);
            session.AddEvent(stateChangeEvent);

            if (eventType == StateChangeEventType.TherapyOn)
            {
                // Settings gathered so far are added at the TherapyOn time.
                settingsLogic.AddSettingsToSession(session, timeSpan);
            }

            // Alarm(s)
            uint valueTransitionAlarm = (uint)(val >> TransitionPatientAlarmShift) & TransitionPatientAlarmMask;
            // These alarm flags come from bits 43-49. They are passed this transition's own offset
            // instead of the fixed 120 seconds used for full records.
            MapPatientAlarmFlags(valueTransitionAlarm, session, TimeSpan.FromSeconds(valueTransition));

            float apnea = ((uint)(val >> TransitionApneaShift)) & TransitionApneaMask;
            if (apnea > 0)
            {
                // A non-zero 5-bit apnea count (1-31) becomes one Apnea event whose value is the
                // count. It is timed valueTransition seconds before the session's last event time.
                TherapyEvent apneaEvent = new TherapyEvent(TherapyEventType.Apnea, session.LastEventRelativeTime - TimeSpan.FromSeconds(valueTransition), apnea);

                session.AddWithoutAdjustingRelativeTime(apneaEvent);
            }

            // next profile records after the blank date should be parsed as Full Records
            if (eventType == StateChangeEventType.EvaluationStart || eventType == StateChangeEventType.MachineOff)
            {
                // Restates the flag already set in the switch: true after types 57 and 59, false
                // after type 60.
                expectBlankData = true;
                return;
            }

            expectBlankData = false;
        }


        private void ParseBlowerOn(TherapySession session, ulong val, UniqueSettingsEventLogic settingsLogic)
        {
            // Blower-on always clears blank mode, so the full records after it produce events
            // again.
            expectBlankData = false;

            uint valueBlowerOn = (uint)(val & BLOWERON_TyMask); // value stored in bits 001-012
            TimeSpan timeSpan = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, valueBlowerOn);

            StateChangeEventType state = StateChangeEventType.MachineOn; // blower on
            var stateChangeEvent = new StateChangeEvent(state, timeSpan);

            // MachineOn and TherapyOn are both stamped with the same time.
            session.AddEvent(stateChangeEvent);

            state = StateChangeEventType.TherapyOn;
            stateChangeEvent = new StateChangeEvent(state, timeSpan);
            session.AddEvent(stateChangeEvent);

            // The mode is set before the CPAP test below, so that test uses the mode carried by
            // this record.
            session.TherapyMode = GetDeviceMode((uint)(val >> BlowerOnModeShift) & BlowerOnModeMask);

            // IPAP 
            float ipap = ((uint)(val >> BlowerOnIpapShift)) & BlowerOnIpapMask;

            // In CPAP mode only the 5-bit EPAP field is used, as the CPAP setting, and the IPAP
            // value read above goes unused. Every pressure setting takes the offset of 4.
            if (session.IsSessionCPaPMode)
            {
                // EPAP 
                var epap = (float)(((uint)(val >> BlowerOnEpapShift)) & BlowerOnEpapMask);
                ParseSettingsChange(epap + 4, SettingsChangeEventType.CPAP, session, settingsLogic);
            }
            else
            {
                ParseSettingsChange(ipap + 4, SettingsChangeEventType.IPAP, session, settingsLogic);

                float epap = ((uint)(val >> BlowerOnEpapShift)) & BlowerOnEpapMask;
                ParseSettingsChange(epap + 4, SettingsChangeEventType.EPAP, session, settingsLogic);
            }

            // RiseTime/Ramp
            float risetime = ((uint)(val >> BlowerOnFlexShift)) & BlowerOnFlexMask;
            // Rise time (3 bits, 0-7) and backup rate (6 bits, 0-63) are passed without scaling.
            ParseSettingsChange(risetime, SettingsChangeEventType.RiseTime, session, settingsLogic);

            // Breath Rate
            float breathrate = ((uint)(val >> BlowerOnBreathShift)) & BlowerOnBreathMask;
            ParseSettingsChange(breathrate, SettingsChangeEventType.BackUpRate, session, settingsLogic);
        }

        #endregion // Full Profile/Transition/Blower On Record Parsing

        /// <summary>
        /// profile &gt;= 0x00 always holds for a byte, so the effective test is 0 to 56 (0x38).
        /// </summary>
        private static bool IsFullProfile(ulong val)
        {
            byte profile = (byte)(((uint)(val >> FullProfileShift) & FullProfileMask));

            if ((profile >= 0x00) && (profile <= 0x38))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only type 58 (0x3A) is a blower-on record; type 57 is handled as a transition.
        /// </summary>
        private static bool IsBlowerOn(ulong val)
        {
            byte profile = (byte)((uint)(val >> FullProfileShift) & FullProfileMask);

            if (profile == 0x3A)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the data source stamped on each profile session. Versions outside the two known
        /// ones throw.
        /// </summary>
        protected override DeviceDataSource ParsingDeviceDataSource
        {
            get
            {
                switch (cdbVersion)
                {
                    case CardDataBlockVersion.Ventilator:
                        return DeviceDataSource.Ventilator_Pesa;
                    case CardDataBlockVersion.Ventilator2:
                        return DeviceDataSource.Ventilator_BondiBlue;
                    default:
                        throw new InvalidSmartcardFormatException("Unrecognized device data source format");
                }
            }
        }

        #region BlowerOn/Transition/FullProfile Records Fields

        /// <summary>
        /// The bit comments on these fields count from 1, so shift is the first listed bit minus 1:
        /// shift 50 covers bits 051-056. The record type shares these bits with FullIpapShift.
        /// </summary>
        private static byte FullProfileShift
        {
            get { return 50; } // bits 051-056    // 6 bits
        }

        private static uint FullProfileMask
        {
            get { return 0x3F; }
        }

        // BlowerOn bits
        private static byte BlowerOnModeShift
        {
            get { return 43; } // bits 044-047
        }

        private static uint BlowerOnModeMask
        {
            get { return 0xF; }
        }

        private static byte BlowerOnIpapShift
        {
            get { return 37; } // bits 038-043
        }

        private static uint BlowerOnIpapMask
        {
            get { return 0x3F; }
        }

        private static byte BlowerOnEpapShift
        {
            get { return 32; } // bits 033-037
        }

        private static uint BlowerOnEpapMask
        {
            get { return 0x1F; }
        }

        private static byte BlowerOnFlexShift
        {
            get { return 29; } // bits 030-032
        }

        private static uint BlowerOnFlexMask
        {
            get { return 0x7; }
        }

        private static byte BlowerOnBreathShift
        {
            get { return 23; } // bits 024-029
        }

        private static uint BlowerOnBreathMask
        {
            get { return 0x3F; }
        }

        /// <summary>
        /// Both 12-bit masks read the same low bits, which hold the seconds offset.
        /// </summary>
        private const uint BLOWERON_TyMask = 0xFFF;                // 12 bits

        private const uint TRANSITION_TyMask = 0xFFF;              // 12 bits

        private static byte TransitionPatientAlarmShift
        {
            get { return 43; } // bits 044-050    // 7 bits
        }

        private static uint TransitionPatientAlarmMask
        {
            get { return 0x7F; }
        }


        private static byte TransitionApneaShift
        {
            get { return 38; } // bits 039-043    // 5 bits
        }

        private static uint TransitionApneaMask
        {
            get { return 0x1F; }
        }

        private static byte FullIpapShift
        {
            get { return 50; } // bits 	051-056    // 6-bits
        }

        private static uint FullIpapMask
        {
            get { return 0x3F; }
        }

        private static byte FullEpapShift
        {
            get { return 45; } // bits 	046-050	   // 5-bits
        }

        private static uint FullEpapMask
        {
            get { return 0x1F; }
        }

        private static byte FullLeakShift
        {
            get { return 40; } // bits 	041-045    // 5-bits
        }

        private static uint FullLeakMask
        {
            get { return 0x1F; }
        }

        private static byte FullExTidShift
        {
            get { return 32; } // bits 	033-040    // 8-bits
        }

        private static uint FullExTidMask
        {
            get { return 0xFF; }
        }

        private static byte FullPeakInsFlowShift
        {
            get { return 27; } // bits 	028-032    // 5-bits
        }

        private static uint FullPeakInsFlowMask
        {
            get { return 0x1F; }
        }

        private static byte FullPctTrigBreathShift
        {
            get { return 20; } // bits 	021-027	   //7-bits
        }

        private static uint FullPctTrigBreathMask
        {
            get { return 0x7F; }
        }

        private static byte FullBreathRateShift
        {
            get { return 14; } // bits 	015-020    // 6-bits
        }

        private static uint FullBreathRateMask
        {
            get { return 0x3F; }
        }

        private static byte FullTiApneaShift
        {
            get { return 7; } // bits 	008-014    // 7-bits
        }

        private static uint FullTiApneaMask
        {
            get { return 0x7F; }
        }

        /// <summary>
        /// Shift 0 places the 7 alarm bits at the bottom of a full record, just below the Ti/ratio
        /// field that starts at shift 7.
        /// </summary>
        private static byte FullPatientAlarmShift
        {
            get { return 0; } // bits 	001-07     // 7-bits
        }

        private static uint FullPatientAlarmMask
        {
            get { return 0x7F; }
        }

        #endregion
    }
}
