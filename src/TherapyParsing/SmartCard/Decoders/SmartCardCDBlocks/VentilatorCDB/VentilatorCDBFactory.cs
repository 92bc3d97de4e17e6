/*
 * Decodes a ventilator's card data block from smart-card bytes and turns its raw sessions into
 * therapy sessions. CreateVDCB finds the profile and questionnaire sub-blocks by reading
 * checksummed control-block copies. CreateTrend and CreateProfile each convert a set of raw
 * sessions. A trend session is read here as a run of two-byte transition records ended by a 0xFF
 * marker, and a subclass parses the summary after that marker. Subclasses supply the data source,
 * profile and summary parsing, final block assembly, the flag-to-event dictionaries and the
 * sub-block boundary values. The shared Map and Parse helpers add events relative to the session's
 * last event time.
 */
using Encore.Logger;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.Base;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using System;
using System.Collections.Generic;
using System.Linq;

using Encore.Utilities;
namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.VentilatorCDB
{
    /// <summary>
    /// Base for version-specific ventilator decoders; shared state (version, dictionaries,
    /// boundaries) lives in protected fields that subclasses fill before the public Create methods
    /// are called.
    /// </summary>
    internal abstract class VentilatorCDBFactory
    {
        /// <summary>
        /// Stamped on every trend session, and checked by MapPatientEventFlags to decide whether
        /// usage-state-change events are emitted.
        /// </summary>
        protected abstract DeviceDataSource ParsingDeviceDataSource{get;}

        /// <summary>
        /// Exposed as CDBVersion and written into the detail block by CreateVDCB; subclasses are
        /// expected to assign it.
        /// </summary>
        protected uint cdbVersion;

        #region Public Properties
        public InteractionTypes InteractionType
        {
            get { return this.interactionType; }
        }
        public uint CDBVersion
        { 
            get { return this.cdbVersion; }
        }

        /// <summary>
        /// These return 0xff cast to the enum unless a subclass overrides them with its own
        /// raw-session event codes.
        /// </summary>
        public virtual RawSessions.EventCodes TrendEventCode { get { return (RawSessions.EventCodes)0xff; } }
        public virtual RawSessions.EventCodes ProfileEventCode { get { return (RawSessions.EventCodes)0xff; } }
        public virtual RawSessions.EventCodes FosqEventCode { get { return (RawSessions.EventCodes)0xff; } }
        #endregion

        /// <summary>
        /// Fills the detail block's version and its profile (PCB) and questionnaire (FCCB)
        /// sub-control blocks, whose begin/end pointers are stored relative to VDCBlockStart in
        /// data and are turned into absolute positions here.
        /// </summary>
        public void CreateVDCB(DetailDataBlock vdcb, byte[] data, int VDCBlockStart)
        {
            // Convert.ToInt32 throws OverflowException if cdbVersion exceeds int.MaxValue.
            vdcb.Version = System.Convert.ToInt32(cdbVersion);

            //PCB
            vdcb.PCB = new SubControlBlock(DetailDataBlock.SubBlockType.ProfileCDB);

            // Layout offsets are relative to the block start, so VDCBlockStart is added to get
            // positions in the whole data array; GetSubControlBlock throws if neither copy of the
            // control block checks out.
            GetSubControlBlock(vdcb.PCB, data, 
                (int)VentilatorBlockLayout.pcb1ValidFlag + VDCBlockStart,
                (int)VentilatorBlockLayout.pcb1BCC + VDCBlockStart);

            //FCCB
            vdcb.FCCB = new SubControlBlock(DetailDataBlock.SubBlockType.FosqCDB);

            GetSubControlBlock(vdcb.FCCB, data, 
                (int)VentilatorBlockLayout.fccb1ValidFlag + VDCBlockStart,
                (int)VentilatorBlockLayout.fccb1BCC + VDCBlockStart);

            // now adjust the boundary tags for common usage block access
            vdcb.PCB.BeginData += (uint)VDCBlockStart;
            // End gets one less added than begin: with VDCBlockStart 100, head 0x0010 becomes
            // BeginData 116 and tail 0x0040 (64) becomes EndData 163.
            vdcb.PCB.EndData += (uint)(VDCBlockStart - 1);
            vdcb.FCCB.BeginData += (uint)VDCBlockStart;
            vdcb.FCCB.EndData += (uint)(VDCBlockStart - 1);

            // Boundaries come from the protected fields, which stay 0 unless the subclass sets
            // them.
            vdcb.PCB.BlockLoBoundary = pdbLoBoundary;
            vdcb.PCB.BlockHiBoundary = pdbHiBoundary;
            vdcb.FCCB.BlockLoBoundary = fcbLoBoundary;
            vdcb.FCCB.BlockHiBoundary = fcbHiBoundary;
        }

        /// <summary>
        /// Builds one therapy session per raw trend session via CreateTrendSession; any format
        /// error in one session propagates and aborts the whole set.
        /// </summary>
        public TherapySessions CreateTrend(RawSessions rawSessions, InteractionTypes dataType)
        {
            TherapySessions ts = new TherapySessions(dataType);
            TherapySession therapySession = null;

            foreach (RawSession rawSession in rawSessions)
            {
                therapySession = CreateTrendSession(rawSession);
                if (therapySession != null)
                {
                    // Trend sessions take their duration from the relative time of the last event
                    // the usage records and summary produced.
                    therapySession.Duration = therapySession.LastEventRelativeTime;
                    ts.Add(therapySession);
                }
            }
            return ts;
        }
        /// <summary>
        /// Same loop as CreateTrend but uses the subclass's profile parser and leaves Duration
        /// untouched; null results are skipped.
        /// </summary>
        public TherapySessions CreateProfile(RawSessions rawSessions, InteractionTypes dataType)
        {
            TherapySessions ts = new TherapySessions(dataType);
            TherapySession therapySession = null;

            foreach (RawSession rawSession in rawSessions)
            {
                therapySession = CreateProfileSession(rawSession);
                if(therapySession != null)
                {
                    ts.Add(therapySession);
                }
            }
            return ts;
        }
        
        /// <summary>
        /// Subclass hook that assembles the final card data block from the parsed profile and trend
        /// sessions, questionnaires and the raw sessions judged invalid.
        /// </summary>
        public abstract CardDataBlock Create(uint cdbVersion,
                                             TherapySessions profileSessions,
                                             TherapySessions longTermTrendSessions,
                                             QuestionnairesData fosqQuestionnaires,
                                             RawSessions invalidProfileSessions,
                                             RawSessions invalidTrendSessions);


        /// <summary>
        /// Subclass parser for one profile session; returning null makes CreateProfile drop it.
        /// </summary>
        protected abstract TherapySession CreateProfileSession(RawSession rawSession);

        /// <summary>
        /// Turns one raw trend session into a therapy session: start time from its CTIME stamp,
        /// then two-byte usage records until the summary marker.
        /// </summary>
        private TherapySession CreateTrendSession(RawSession rawSession)
        {
            TherapySession session = null;
            
            // An empty trend log is treated as a card format error rather than skipped.
            if(rawSession.IsEmpty)
            {
                throw new InvalidSmartcardFormatException("CDB: Trend Log Empty");
            }

            DateTime sessionStartTime;
            try
            {
                // Trend messages are time-stamped with a CTIME structure
                sessionStartTime = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);
                session = new TherapySession(sessionStartTime);
                session.DataSource = ParsingDeviceDataSource;
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Bad CTIME values surface as ArgumentOutOfRangeException and are rewrapped so
                // callers only see the card format exception.
                throw new InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", e);
            }

            int index = 0;
            byte val;
            byte tSummaryCode = TrendSummaryCode;
            // The marker is only tested at even offsets (record starts); if the bytes run out
            // before any marker, the session is returned with no summary.
            while (rawSession.getByte(index, out val))
            {
                if (val == tSummaryCode)
                {
                    // Index is pre-incremented so the summary parser starts at the byte after the
                    // 0xFF marker, and nothing after the summary is read here.
                    ParseTrendSummary(rawSession, ++index, session);
                    break;
                }
                // Each usage record is two bytes; a record cut short at the end of the session
                // throws inside ParseUsageRecord.
                ParseUsageRecord(rawSession, index, session);
                index += 2;
            }

            return session;
        }

        /// <summary>
        /// Subclass parser for the trend summary; index is the first byte after the marker.
        /// </summary>
        protected abstract void ParseTrendSummary(RawSession rawSession, 
                                                 int index,
                                                 TherapySession trendSession);

        /// <summary>
        /// Byte value that ends the usage records and starts the summary in a trend session.
        /// </summary>
        private static byte TrendSummaryCode { get { return 0xff; } }

        /// <summary>
        /// Adds one event per entry of patientAlarmDict whose key shares any bit with value; an
        /// empty dictionary or a zero value adds nothing.
        /// </summary>
        protected void MapPatientAlarmFlags(uint value,
                                          TherapySession ts,
                                          TimeSpan timeInterval)
        {

            // prune irrelevant events
            // this is necessary as info may have alarms stored

            foreach (KeyValuePair<uint, TherapyEventType> alarm in patientAlarmDict)
            {
                if ((value & alarm.Key) > 0)
                {
                    // Once the session has advanced, the event is back-dated by one interval and
                    // added without moving the session clock: last time 10 min, interval 2 min
                    // gives an event at 8 min; at time zero it is added normally at zero.
                    if (ts.LastEventRelativeTime > TimeSpan.FromSeconds(0))
                    {
                        TherapyEvent evt = new TherapyEvent(alarm.Value, 
                                                            ts.LastEventRelativeTime - timeInterval);
                        ts.AddWithoutAdjustingRelativeTime(evt);
                    }
                    else
                    {
                        TherapyEvent evt = new TherapyEvent(alarm.Value,
                                                            ts.LastEventRelativeTime);
                        ts.AddEvent(evt);
                    }
                }
            }
        }

        /// <summary>
        /// Same masking and timing rule as MapPatientAlarmFlags, driven by patientEventDict.
        /// </summary>
        protected void MapPatientEventFlags(uint val,
                                          TherapySession ts,
                                          TimeSpan timeInterval)
        {

            // prune irrelevant events
            // this is necessary as info may have alarms stored
            // We also need to set the data source for detecting the 
            // PatientUsageStateChange: Dual control event for only the 
            // trend data.
            foreach (KeyValuePair<uint, TherapyEventType> patientEvent in patientEventDict)
            {
                if ((val & patientEvent.Key) > 0)
                {
                    // Usage-state-change events are only kept when this decoder parses long-term
                    // trend data; every other mapped event is always added.
                    if ((patientEvent.Value != TherapyEventType.PatientUsageStateChange)
                        || (ParsingDeviceDataSource == DeviceDataSource.TherapyDeviceLongTermTrend))
                    {
                        if (ts.LastEventRelativeTime > TimeSpan.FromSeconds(0)) 
                        {
                            TherapyEvent evt = new TherapyEvent(patientEvent.Value, 
                                                                ts.LastEventRelativeTime - timeInterval);
                            ts.AddWithoutAdjustingRelativeTime(evt);
                        }
                        else
                        {
                            TherapyEvent evt = new TherapyEvent(patientEvent.Value, 
                                                                ts.LastEventRelativeTime);
                            ts.AddEvent(evt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same masking and timing rule as MapPatientAlarmFlags, driven by
        /// auxiliaryPatientEventDict.
        /// </summary>
        protected void MapAuxiliaryPatientEventFlags(uint val,
                                          TherapySession ts,
                                          TimeSpan timeInterval)
        {

            // prune irrelevant events
            // this is necessary as info may have AUX  alarms stored
            foreach (KeyValuePair<uint, TherapyEventType> auxpatientEvent in auxiliaryPatientEventDict)
            {
                if ((val & auxpatientEvent.Key) > 0)
                {
                    if (ts.LastEventRelativeTime > TimeSpan.FromSeconds(0))
                    {
                        TherapyEvent evt = new TherapyEvent(auxpatientEvent.Value, 
                                                            ts.LastEventRelativeTime - timeInterval);
                        ts.AddWithoutAdjustingRelativeTime(evt);
                    }
                    else
                    {
                        TherapyEvent evt = new TherapyEvent(auxpatientEvent.Value,
                                                            ts.LastEventRelativeTime);
                        ts.AddEvent(evt);
                    }
                }
            }
        }

        /// <summary>
        /// Records a settings value at the session's current last event time and also feeds it to
        /// the shared settings logic, which tracks settings across events.
        /// </summary>
        protected static void ParseSettingsChange(float val,
                                                 SettingsChangeEventType type,
                                                 TherapySession ts,
                                                 UniqueSettingsEventLogic settingsLogic)
        {
            SettingsChangeEvent sce = new SettingsChangeEvent(type,
                                                              ts.LastEventRelativeTime,
                                                              val);
            ts.AddEvent(sce);
            // when settings change is duplicate, then this is ignored
            settingsLogic.AddSetting(sce);
        }

        /// <summary>
        /// Maps a therapy-mode code to the enum; 15 and any code above 16 fall through to Unknown
        /// instead of failing.
        /// </summary>
        protected static TherapyModes GetTherapyMode(uint val)
		{
            switch (val)
            {
                case 0:
                    return TherapyModes.CPAP;
                case 1:
                    return TherapyModes.BIPAP;
                case 2:
                    return TherapyModes.APAC;
                case 3:
                    return TherapyModes.APAP;
                case 4:
                    return TherapyModes.BIPAP_STD;
                case 5:
                    return TherapyModes.BIPAP_ST;
                case 6:
                    return TherapyModes.BIPAP_STA;
                case 7:
                    return TherapyModes.BIPAP_AVAPS;
                case 8:
                    return TherapyModes.APAC_SELECTABLE;
                case 9:
                    return TherapyModes.VSIMV;
                case 10:
                    return TherapyModes.SIMV_PSV;
                case 11:
                    return TherapyModes.PSIMV;
                case 12:
                    return TherapyModes.BIPAP_ASV;
                case 13:
                    return TherapyModes.AVAPS_AE;
                case 14:
                    return TherapyModes.ASV_AE;
                case 16:
                    return TherapyModes.PAV;
                default:
                    return TherapyModes.Unknown;
            }
        }

        /// <summary>
        /// A separate table from GetTherapyMode: here 2, 3 and 9 are CPAP variants and 13–15 shift
        /// by one (13 is BIPAP_ASV, 14 AVAPS_AE, 15 ASV_AE), so the two methods are not
        /// interchangeable.
        /// </summary>
        protected static TherapyModes GetDeviceMode(uint deviceMode)
        {
            switch (deviceMode)
            {
                case 0:
                    return TherapyModes.CPAP;
                case 1:
                    return TherapyModes.BIPAP;
                case 2:
                    return TherapyModes.CPAP_VPaP_S;
                case 3:
                    return TherapyModes.CPAP_VPaP_T;
                case 4:
                    return TherapyModes.BIPAP_STD;
                case 5:
                    return TherapyModes.BIPAP_ST;
                case 6:
                    return TherapyModes.BIPAP_STA;
                case 11:
                    return TherapyModes.SIMV_PSV;
                case 12:
                    return TherapyModes.PSIMV;
                case 13:
                    return TherapyModes.BIPAP_ASV;
                case 14:
                    return TherapyModes.AVAPS_AE;
                case 15:
                    return TherapyModes.ASV_AE;
                case 7:
                    return TherapyModes.BIPAP_AVAPS;
                case 8:
                    return TherapyModes.APAC_SELECTABLE;
                case 10:
                    return TherapyModes.VSIMV;
                case 9:
                    return TherapyModes.CPAP_PC;
                case 16:
                    return TherapyModes.PAV;
                // Unlike GetTherapyMode, an unmapped device mode aborts parsing with a format
                // error.
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected mode in Trend");


            }
        }

        /// <summary>
        /// Decodes one usage record: low 13 bits are a relative time scaled by 30, and the bits
        /// above are the transition type. Example: 0x2005 gives time 5 (150 after scaling) and type
        /// 1, StateChangeComplete.
        /// </summary>
        private static void ParseTransitionChange(TherapySession session,
                                           uint transitionVal)
        {
            uint relTime = transitionVal & 0x1FFF;

            TimeSpan timeStamp = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, relTime * 30);

            // Types 4–7 keep this 0xff value, and an event is still added with it.
            StateChangeEventType sceType = (StateChangeEventType)0xff;

            switch (transitionVal >> 13)
            {
                case 1:
                    sceType = StateChangeEventType.StateChangeComplete;
                    break;
                case 0:
                    sceType = StateChangeEventType.StateChangeBegin;
                    break;
                case 2:
                    sceType = StateChangeEventType.StateChangeSettingsLoadBegin;
                    break;
                case 3:
                    sceType = StateChangeEventType.DeviceChangeComplete;
                    break;
                default:
                    break;
            }

            session.AddEvent(new StateChangeEvent(sceType, timeStamp));

            // A completed state change also yields a DeviceChangeComplete event at the same
            // timestamp, so each such record adds two events.
            if (sceType == StateChangeEventType.StateChangeComplete)
            {
                StateChangeEvent sce = new StateChangeEvent(StateChangeEventType.DeviceChangeComplete, timeStamp);
                session.AddEvent(sce);
            }
        }

        /// <summary>
        /// Reads the two-byte record at index and hands it to ParseTransitionChange; a read past
        /// the end of the raw session is a format error.
        /// </summary>
        private static void ParseUsageRecord(RawSession rawSession,
                                      int index,
                                      TherapySession trendSession)
        {

            uint transitionVal;

            if (rawSession.get2Byte(index, out transitionVal))
            {
                ParseTransitionChange(trendSession, transitionVal);
            }
            else
            {
                throw new InvalidSmartcardFormatException("CDB : unexpected end of trend session");
            }
        }

        /// <summary>
        /// Validates a six-byte control block (flag, 2-byte head, 2-byte tail, BCC) and copies its
        /// pointers; if the first copy fails, the copy six bytes later is tried.
        /// </summary>
        private static void GetSubControlBlock(SubControlBlock subCCB,
                                               byte[] data,
                                               int validFlagPos,
                                               int bccPos)
        {
            byte checksum = 0;

            // The byte sum wraps modulo 256: flag 1, head 0x0010 and tail 0x0040 sum to 0x51,
            // which must equal the stored BCC byte.
            for (int i = validFlagPos; i < bccPos; i++)
            {
                checksum += data[i];
            }
            if (checksum == data[bccPos]
                && data[validFlagPos] == 1)
            {
                subCCB.Valid = (data[validFlagPos] == 1);
                // Head and tail pointers are big-endian: bytes 0x01, 0x20 give 0x0120 (288).
                subCCB.BeginData = (uint)((data[validFlagPos + 1] << 8) + data[validFlagPos + 2]);
                subCCB.EndData = (uint)((data[validFlagPos + 3] << 8) + data[validFlagPos + 4]);
            }
            else
            {
                checksum = 0;
                // The second copy sits six bytes further on, matching the pcb2/fccb2 offsets in
                // the layout enum.
                validFlagPos += 6;
                bccPos += 6;
                for (int i = validFlagPos; i < bccPos; i++)
                {
                    checksum += data[i];
                }
                if (checksum == data[bccPos]
                    && data[validFlagPos] == 1)
                {
                    subCCB.Valid = (data[validFlagPos] == 1);
                    subCCB.BeginData = (uint)((data[validFlagPos + 1] << 8) + data[validFlagPos + 2]);
                    subCCB.EndData = (uint)((data[validFlagPos + 3] << 8) + data[validFlagPos + 4]);
                }
                else
                {
                    // Reached only when both copies have a bad sum or a flag other than 1; the
                    // sub-block is then left unset and parsing stops.
                    throw new InvalidSmartcardFormatException("CDB - Checksum error in CDB 12");
                }
            }
        }
        /**
         * Beyond here really only used by internal classes
         */
        protected IDictionary<uint, TherapyEventType> patientEventDict = new Dictionary<uint, TherapyEventType>();
        /// <summary>
        /// Each key is a bit mask tested against a flag word, and each value is the event emitted
        /// when any of its bits are set; subclasses populate these.
        /// </summary>
        protected IDictionary<uint, TherapyEventType> patientAlarmDict = new Dictionary<uint, TherapyEventType>();
        protected IDictionary<uint, TherapyEventType> auxiliaryPatientEventDict = new Dictionary<uint, TherapyEventType>();
        /// <summary>
        /// Returned by InteractionType; subclasses assign it.
        /// </summary>
        protected InteractionTypes interactionType;
        
        /// <summary>
        /// Copied onto the PCB and FCCB by CreateVDCB as their block limits.
        /// </summary>
        protected uint pdbLoBoundary,
                       pdbHiBoundary,
                       fcbLoBoundary,
                       fcbHiBoundary;

        /// <summary>
        /// Sequential alarm codes from 0 to 7.
        /// </summary>
        protected enum PatientAlarmFlags
        {
            NoAlarms = 0,
            Apnea = 1,
            Disconnect = 2,
            LowMinuteVentilation = 3,
            LowPressure = 4,
            HighPressure = 5,
            LowTidalVolume = 6,
            LowPressureSupport = 7,
        }


        #region CCB offsets from CCB start
        /**
         * Basic parseable structure
         *  This should not be used outside VentilatorCCB
         * */

        private enum VentilatorBlockLayout
        {
            /// <summary>
            /// Byte offsets from the control block start: each sub-block has two six-byte copies,
            /// and only copy 1's flag and BCC are named in code, with copy 2 reached by the +6
            /// step.
            /// </summary>
            pcb1ValidFlag = 2,
            pcb1HeadPtr = 3,
            pcb1TailPtr = 5,
            pcb1BCC = 7,
            pcb2ValidFlag = 8,
            pcb2HeadPtr = 9,
            pcb2TailPtr = 11,
            pcb2BCC = 13,
            fccb1ValidFlag = 14,
            fccb1HeadPtr = 15,
            fccb1TailPtr = 17,
            fccb1BCC = 19,
            fccb2ValidFlag = 20,
            fccb2HeadPtr = 21,
            fccb2TailPtr = 23,
            fccb2BCC = 25
        }
        #endregion
    }
}
