/*
 * Decodes the SmartAuto CPAP card data in three parts. createDDCB finds the PCB, HCB and FCCB
 * control blocks inside a detail data block and turns their data pointers into absolute positions.
 * Trend records come from a bit-packed summary. Each 16-bit profile record is split by the masks
 * and shifts declared here into pressure, leak, event and snore fields. The handlers for these
 * fields, and the transition and settings handlers, append events to a TherapySession. Each event
 * is timed against the session's LastEventRelativeTime. Fields that cannot be decoded raise
 * InvalidSmartcardFormatException.
 */
using System;
using System.Collections.Generic;
using Encore.Logger;
using Encore.Utilities;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.Base;
using CalveLin.TherapyDataContainers.DataParsing.Common;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;


namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance.SmartAutoCDB
{
    using CalveLin.TherapyDataContainers.PTD.Events;

    public class SmartAutoCPAPCDBFactory : SleepDeviceDataFactory
    {
        public SmartAutoCPAPCDBFactory(uint CDBVersion) : base(CDBVersion) { }
        
        // ====================================================
        // DDCB parsing Region
        // ====================================================
        #region DDCB parsing Region
        protected override DeviceDataSource ParsingDeviceDataSource {
            get {
                return DeviceDataSource.ResSpiroPcode;
            }
        }

        /// <summary>
        /// Offsets are relative to DDCBlockStart. Each block takes six bytes: a one-byte valid
        /// flag, two two-byte fields and a one-byte BCC. For example pcb1 runs from 0x02 to 0x07.
        /// </summary>
        private enum DetailDataBlockLayoutv2
        {
            pcb1ValidFlag = 0x02,
            pcb1HeadPtr = 0x03,
            pcb1TailPtr = 0x05,
            pcb1BCC = 0x07,

            pcb2ValidFlag = 0x08,
            pcb2HeadPtr = 0x09,
            pcb2TailPtr = 0x0B,
            pcb2BCC = 0x0D,

            hcb1ValidFlag = 0x0E,
            hcb1HeadPtr = 0x0F,
            hcb1NumItems = 0x11,
            hcb1BCC = 0x13,

            hcb2ValidFlag = 0x14,
            hcb2HeadPtr = 0x15,
            hcb2NumItems = 0x17,
            hcb2BCC = 0x19,

            fccb1ValidFlag = 0x1A,
            fccb1HeadPtr = 0x1B,
            fccb1TailPtr = 0x1D,
            fccb1BCC = 0x1F,

            fccb2ValidFlag = 0x20,
            fccb2HeadPtr = 0x21,
            fccb2TailPtr = 0x23,
            fccb2BCC = 0x25,
        }

        /// <summary>
        /// The version is set before the base call. Each control block is then read from its flag
        /// byte up to its BCC byte, which is index + 5.
        /// </summary>
        public override void createDDCB(DetailDataBlock ddcb, byte[] data, int DDCBlockStart)
        {
            ddcb.Version = 0x02;

            base.createDDCB(ddcb, data, DDCBlockStart);

            int index;

            index = (int)DetailDataBlockLayoutv2.pcb1ValidFlag + DDCBlockStart;

            ddcb.PCB = new SubControlBlock(DetailDataBlock.SubBlockType.PCB);
            getSubControlBlock(ddcb.PCB, data, index, index + 5);

            index = (int)DetailDataBlockLayoutv2.hcb1ValidFlag + DDCBlockStart;
            ddcb.HCB = new HistogramControlBlock();
            getHistogramControlBlock(ddcb.HCB, data, index, index + 5);

            index = (int)DetailDataBlockLayoutv2.fccb1ValidFlag + DDCBlockStart;
            ddcb.FCCB = new SubControlBlock(DetailDataBlock.SubBlockType.FCCB);
            getSubControlBlock(ddcb.FCCB, data, index, index + 5);

            // Begin pointers are stored relative to the block start, so DDCBlockStart is added to
            // them. End pointers get DDCBlockStart - 1 added. For example, with a start of 0x40,
            // an EndData of 0x100 becomes 0x13F. HCB has no EndData adjustment here.
            ddcb.PCB.BeginData = ddcb.PCB.BeginData + (uint)DDCBlockStart;
            ddcb.PCB.EndData = ddcb.PCB.EndData + (uint)(DDCBlockStart - 1); // note for the SC CDB the ddcb.PCB.EndData = LoBoundary + TotalSessionSize !!
            ddcb.HCB.BeginData = ddcb.HCB.BeginData + (uint)DDCBlockStart;
            ddcb.FCCB.BeginData = ddcb.FCCB.BeginData + (uint)DDCBlockStart;
            ddcb.FCCB.EndData = ddcb.FCCB.EndData + (uint)(DDCBlockStart - 1);

            // These are fixed absolute limits, not offset by DDCBlockStart. They tile the card:
            // HCB 0x00D8–0x0B2D, then PCB 0x0B2E–0x5DFF, then FCCB 0x5E00–0x7FFF, each starting
            // one byte after the previous one ends.
            ddcb.PCB.BlockLoBoundary = 0x0B2E;
            ddcb.PCB.BlockHiBoundary = 0x5DFF;
            ddcb.HCB.BlockLoBoundary = 0x00D8;
            ddcb.HCB.BlockHiBoundary = 0x0B2D;
            ddcb.FCCB.BlockLoBoundary = 0x5E00;
            ddcb.FCCB.BlockHiBoundary = 0x7FFF;
        }

        /// <summary>
        /// Merge are required to set correct TherapyMode for Trend and Profile sessions.
        /// There isn't necessarily only one mode. But after this function, there should be just one.
        /// </summary>
        /// <param name="profileSessions">Profile Sessions List</param>
        /// <param name="trendSessions">Trend Session List</param>
        public override void MergeDeviceModes(TherapySessions profileSessions, TherapySessions trendSessions)
        {
            // This device reports only SmartAuto, so every profile session is given that mode
            // regardless of what parsing set.
            foreach (TherapySession session in profileSessions)
            {
                session.TherapyMode = TherapyModes.SmartAuto;
            }

            // Trend sessions also carry the mode on their device summary when one exists. A null
            // summary is skipped.
            foreach (TherapySession session in trendSessions)
            {
                session.TherapyMode = TherapyModes.SmartAuto;
                if (session.TherapyDeviceSummary != null)
                {
                    session.TherapyDeviceSummary.TherapyMode = TherapyModes.SmartAuto;
                }
            }

        }
        #endregion

        // ====================================================
        // Trend Parsing Stuff Region
        // ====================================================
        #region Trend Parsing Stuff Region


        protected override byte TrendSummaryCode { get { return 0xFF; } }

        /// <summary>
        /// Public pass-through that exposes the protected parseTrendSummary unchanged.
        /// </summary>
        public void nunitParseTrendSummary(RawSession rawSession, int index, TherapySession autoTrendSession)
        {
            parseTrendSummary(rawSession, index, autoTrendSession);
         }


        /// <summary>
        /// The fields are read back to back from a bit stream at index. The running offset must
        /// advance by each field's width, and the trailing comments give the offset after each
        /// read. The last field starts at bit 128 and ends at bit 136.
        /// </summary>
        protected override void parseTrendSummary(RawSession rawSession, int index, TherapySession autoTrendSession)
        {
            SmartAutoTrendSummary trendSummary = new SmartAutoTrendSummary(autoTrendSession.TherapyMode);

            int offset = 0;
            int size = 5;

            // Titrated pressures are stored minus 3, so a raw 0 means 3 and the 5-bit maximum of
            // 31 means 34.
            trendSummary.MinTitratedCPAP = 3 + rawSession.extractBits(index, offset, size);
            offset += size; // 5
            trendSummary.MaxTitratedCPAP = 3 + rawSession.extractBits(index, offset, size);
            offset += size; // 10
            
            size = 7;
            trendSummary.VariableBreathingIndex = rawSession.extractBits(index, offset, size);
            offset += size; // 17
            trendSummary.NRAHIndex = rawSession.extractBits(index, offset, size);
            offset += size; // 24
            
            size = 8;
            trendSummary.SevereSnoringIndex = rawSession.extractBits(index, offset, size);
            offset += size; // 32

            trendSummary.FlowLimitationIndex = rawSession.extractBits(index, offset, size);
            offset += size; // 40
            trendSummary.HypopneaIndex = rawSession.extractBits(index, offset, size);
            offset += size; // 48
            trendSummary.ApneaIndex = rawSession.extractBits(index, offset, size);
            offset += size; // 56
            trendSummary.NinetyPctLeak = rawSession.extractBits(index, offset, size);
            offset += size; // 64
            trendSummary.AvgLeak = rawSession.extractBits(index, offset, size);
            offset += size; // 72
            trendSummary.MaxLeak = rawSession.extractBits(index, offset, size);
            offset += size; // 80

            trendSummary.NinetyPctPressure = getPressureSettingTenthCmRes(rawSession.extractBits(index, offset, size));
            offset += size; // 88
            trendSummary.AvgPressure = getPressureSettingTenthCmRes(rawSession.extractBits(index, offset, size));

            offset += size; // 96

            // Because the field is 8 bits wide, at most 255 minutes of large leak can be recorded.
            trendSummary.MinutesLargeLeak = TimeSpan.FromMinutes(rawSession.extractBits(index, offset, size));
            offset += size; // 104

            size = 16;
            // This field is 16 bits wide, so apnea time tops out at 65535 seconds.
            trendSummary.SecondsApnea = TimeSpan.FromSeconds(rawSession.extractBits(index, offset, size));
            offset += size; // 120
            size = 8;
            // Back to 8-bit fields, which also carry the +3 offset. The maximum setting is read
            // last, at bit 128.
            trendSummary.OverallMinPressureSetting = 3 + rawSession.extractBits(index, offset, size);
            offset += size; // 128
            trendSummary.OverallMaxPressureSetting = 3 + rawSession.extractBits(index, offset, size);
            autoTrendSession.AddStatistics(trendSummary);
        }


        /// <summary>
        /// Coded in steps of a tenth above a base of 3. For example, a code of 72 gives 3 + 7.2 =
        /// 10.2, and a code of 255 gives 28.5.
        /// </summary>
        static float getPressureSettingTenthCmRes(uint pressureCoding)
        {
            float pressure = 3;
            float tweak = pressureCoding * 0.1f;
            pressure += tweak;
            return pressure;
        }

        // have seen a usage summary record within header, but no activity reported
        protected override void parseUsageRecord(RawSession rawSession, int index, TherapySession autoTrendSession)
        {
            uint val;

            // A usage record is a single two-byte transition word. It is decoded with a null
            // settingsLogic, so a 0xC machine-off record here does not flush any pending settings.
            // A failed read throws.
            if (rawSession.get2Byte(index, out val))
            {
                parseTransitionChange(autoTrendSession, val, null);
            }
            else
            {
                throw new InvalidSmartcardFormatException("CDB : unexpected end of trend session");
            }
        }

        #endregion

        // ====================================================
        // Profile Parsing Stuff Region
        // ====================================================
        #region Profile Parsing Stuff Region

        protected override uint ProfileStopEvent { get { return 0xffff; } }
        /// <summary>
        /// With these masks and shifts a 16-bit profile word splits as follows: bits 7–10 hold the
        /// leak, bits 3–6 the event code and bits 0–2 the snore code.
        /// </summary>
        protected override uint LeakMask { get { return 0x000F; } }
        protected override int LeakShift { get { return 7; } }
        protected override uint EventMask { get { return 0x0F; } }
        protected override int EventShift { get { return 3; } }
        protected override uint SnoreMask { get { return 0x07; } }
        protected override int SnoreShift { get { return 0; } }

        /// <summary>
        /// The pressure sits in the top five bits, 11–15.
        /// </summary>
        protected override uint PressureMask { get { return 0x001F; } }
        protected override int PressureShift { get { return 11; } }

        /// <summary>
        /// Only the top nibble decides the match, and 0x9, 0xA, 0xB and 0xC are accepted. For
        /// example, 0xA01E masks to 0xA000 and returns true, while 0x801E returns false.
        /// </summary>
        protected override bool transitionRecord(uint val)
        {
            uint mask;
            mask = 0xf << 12;
            uint maskedval = val & mask;
            bool result;
            bool simpleAutoTransition = (maskedval == (0x0a << 12));
            bool SPAPTransition = (maskedval == (0x09 << 12));
            bool EPAPTransition = (maskedval == (0x0b << 12));
            bool statusTransition = (maskedval == (0x0c << 12));

            result = simpleAutoTransition || statusTransition || EPAPTransition || SPAPTransition;
            return result;
        }

        /// <summary>
        /// Only the top five bits are compared. 0x1A &lt;&lt; 11 is 0xD000 and 0x1B &lt;&lt; 11 is
        /// 0xD800, so 0xD805 matches and 0xE000 does not. Top nibble 0xD never overlaps the
        /// transition nibbles 0x9–0xC.
        /// </summary>
        protected override bool settingsChangeRecord(uint val)
        {
            // masking to only first 5 bits appears to fix the OperatingMode issue
            uint mask = 0xf800;
            uint maskedval = val & mask;
            bool minPressureSettingChange = (maskedval == (0x1b << 11));
            bool pressureSettingChange = (maskedval == (0x1a << 11));

            return (minPressureSettingChange || pressureSettingChange);
        }

        /// <summary>
        /// Accepts codes 0 to 17 and returns 3 to 20. For example, 7 gives 10. This is the same
        /// range as the SmartAuto histogram pressures. Any larger code throws.
        /// </summary>
        private static uint getPressureVal(uint encodedPressureVal)
        {
            uint pressureVal = 0;
            if ((encodedPressureVal >= 0) && (encodedPressureVal <= 17))
                pressureVal = (byte)(encodedPressureVal + 3);
            else
                throw new InvalidSmartcardFormatException("CDB - unexpected pressure value in profile");

            return pressureVal;
        }

        /// <summary>
        /// When the top five bits are 0x1B the record is an EPAP setting, and any other value gives
        /// IPAP. The low five bits are the pressure code, and the event takes the last event time
        /// with no added step.
        /// </summary>
        protected override void parseSettingsChange(TherapySession autoProfileSession, uint settingsVal, UniqueSettingsEventLogic settingsLogic)
        {
            SettingsChangeEvent setting;
            if ((settingsVal >> 11) == 0x1B)
                setting = new SettingsChangeEvent(SettingsChangeEventType.EpapSetting, DeviceEvent.CalcRelativeTime(autoProfileSession.LastEventRelativeTime, 0), (byte)getPressureVal(settingsVal & PressureMask));
            else
                setting = new SettingsChangeEvent(SettingsChangeEventType.IpapSetting, DeviceEvent.CalcRelativeTime(autoProfileSession.LastEventRelativeTime, 0), (byte)getPressureVal(settingsVal & PressureMask));

            // settingsLogic is used here without a null check, so callers of this path must pass
            // one. The setting is held there and also added to the session at once.
            settingsLogic.AddSetting(setting);
            autoProfileSession.AddEvent(setting);
        }

        /// <summary>
        /// The low 12 bits are the time step from the last event, and the top nibble selects the
        /// kind of transition. For example, 0xC00A is a machine-off step of 10.
        /// </summary>
        protected override void parseTransitionChange(TherapySession autoSession, uint transitionVal, UniqueSettingsEventLogic settingsLogic)
        {
            uint mask = 0x0FFF;
            uint event_time = transitionVal & mask;
            TimeSpan eventTime = TimeSpan.MinValue;     // never expect this to stay this way!
            StateChangeEventType stateChangeEventType = (StateChangeEventType)0xFF;		// ditto

            switch (transitionVal >> 12)
            {
                // The same time is used for two events: a MachineOff event added here, then an
                // AutoStart event added after the switch.
                case 0xA: // simple-auto transition
                    eventTime = DeviceEvent.CalcRelativeTime(autoSession.LastEventRelativeTime, event_time);
                    stateChangeEventType = StateChangeEventType.AutoStart;
                    StateChangeEvent autoPapStop = new StateChangeEvent(StateChangeEventType.MachineOff, eventTime);
                    autoSession.AddEvent(autoPapStop);
                    break;
                // Only in the trend section is the step multiplied by 60. For example, 0x9005
                // gives a step of 300 instead of 5. The profile section uses the raw value.
                case 0x9: // SPAP transition : in ResMed this was specified as seonds. but ours are minutes!
                    if (sectionBeingParsed == ParseSection.trend)
                    {
                        event_time *= 60;
                    }
                    eventTime = DeviceEvent.CalcRelativeTime(autoSession.LastEventRelativeTime, event_time);
                    stateChangeEventType = StateChangeEventType.IpapStart;
                    break;
                case 0xB: // TPAP transition : in ResMed this was specified as seonds. but ours are minutes!
                    if (sectionBeingParsed == ParseSection.trend)
                    {
                        event_time *= 60;
                    }
                    eventTime = DeviceEvent.CalcRelativeTime(autoSession.LastEventRelativeTime, event_time);
                    stateChangeEventType = StateChangeEventType.EpapStart;
                    break;
                // Pending setting events are flushed at the machine-off time, so they land before
                // the session stops. This happens only when settingsLogic is non-null.
                case 0xC: // re-purposed for machine off? was "mask off" - CPAP?
                    eventTime = DeviceEvent.CalcRelativeTime(autoSession.LastEventRelativeTime, event_time);
                    stateChangeEventType = StateChangeEventType.MachineOff;
                    // flush any accumulated setting events and insert into tree
                    if (settingsLogic != null)
                        settingsLogic.AddSettingsToSession(autoSession, eventTime);
                    break;
            }

            StateChangeEvent stateChange = new StateChangeEvent(stateChangeEventType, eventTime);
            autoSession.AddEvent(stateChange);
        }


        /// <summary>
        /// The first field decoded from a profile word moves time forward by 30 from the last
        /// event. Once updatedRelTime is true, later fields in the same word use a step of 0. The
        /// method always returns true, so any field after it shares its time.
        /// </summary>
        protected override bool parsePressure(bool updatedRelTime, TherapySession autoProfileSession, uint encodedPressureVal)
        {
            bool relTimeUpdated = updatedRelTime;
            PressureChangeEvent setting;
            setting = new PressureChangeEvent(PressureChangeEventType.Actual, DeviceEvent.CalcRelativeTime(autoProfileSession.LastEventRelativeTime, (uint)((relTimeUpdated == true) ? 0 : 30)), getPressureVal(encodedPressureVal));
            autoProfileSession.AddEvent(setting);
            relTimeUpdated = true;
            return relTimeUpdated;
        }

        /// <summary>
        /// A 4-bit leak code maps to code × 7 + 4, which gives a range of 4 to 109. For example, a
        /// code of 3 gives 25.
        /// </summary>
        protected override bool parseLeak(bool updatedRelTime, TherapySession autoProfileSession, uint leakVal)
        {
            bool relTimeUpdated = updatedRelTime;
            short leak = (short)((leakVal * 7) + 4);
            FlowEvent flowEvent = new FlowEvent(FlowEventType.Normal, DeviceEvent.CalcRelativeTime(autoProfileSession.LastEventRelativeTime, (uint)((relTimeUpdated == true) ? 0 : 30)), leak);
            autoProfileSession.AddEvent(flowEvent);
            relTimeUpdated = true;
            return relTimeUpdated;

        }

        /// <summary>
        /// A code of 0 is never passed here because parseEvent skips it. Codes 7 to 15, which the
        /// 4-bit field allows, throw.
        /// </summary>
        static TherapyEventType mapTherapyEvents(uint eventVal)
        {
            switch (eventVal)
            {
                case 1:
                    return TherapyEventType.Apnea;
                case 2:
                    return TherapyEventType.Hypopnea;
                case 3:
                    return TherapyEventType.FlowLimitation;
                case 4:
                    return TherapyEventType.VariableBreathing;
                case 5:
                    return TherapyEventType.CheyneStokes_CA;
                case 6:
                    return TherapyEventType.MixedSleepApnea;
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected event in profile");
            }
        }

        /// <summary>
        /// Codes 1 to 3 are valid. Codes 4 to 7, which the 3-bit field allows, throw.
        /// </summary>
        static TherapyEventType mapSnoreEvents(uint snoreVal)
        {
            switch (snoreVal)
            {
                case 1:
                    return TherapyEventType.VibratorySnore;
                case 2:
                    return TherapyEventType.PartialTotalOcclusion_PTO;
                case 3:
                    return TherapyEventType.Snore;
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected event in profile");
            }
        }

        /// <summary>
        /// Timed like parsePressure and parseLeak, but the result is then moved back 30 seconds
        /// when positive. The event and snore entries share that time. They are added through
        /// AddWithoutAdjustingRelativeTime, unlike the pressure and leak events, which use
        /// AddEvent.
        /// </summary>
        protected override bool parseEvent(bool updatedRelTime, TherapySession autoProfileSession, uint eventVal, uint snoreVal)
        {
            bool relTimeUpdated = updatedRelTime;
            TimeSpan eventTime = DeviceEvent.CalcRelativeTime(autoProfileSession.LastEventRelativeTime, (uint)((relTimeUpdated == true) ? 0 : 30));

            if (eventTime > TimeSpan.Zero)
            {
                eventTime = eventTime - TimeSpan.FromSeconds(30);
            }

            // If both codes are 0, nothing is added and the incoming flag is returned unchanged.
            if (eventVal != 0)
            {
                TherapyEvent therapyEvent = new TherapyEvent(mapTherapyEvents(eventVal), eventTime);
                autoProfileSession.AddWithoutAdjustingRelativeTime(therapyEvent);
                relTimeUpdated = true;
            }

            if (snoreVal != 0)
            {
                TherapyEvent therapyEvent = new TherapyEvent(mapSnoreEvents(snoreVal), eventTime);
                autoProfileSession.AddWithoutAdjustingRelativeTime(therapyEvent);
                relTimeUpdated = true;
            }

            return relTimeUpdated;
        }

        // temporary unoreodox MS test mechanism
        public void nunitParseProfile(TherapySession profileSession, uint val, UniqueSettingsEventLogic sessionLogic)
        {
            // Public pass-through to the base class's parseProfileRecord. It is given the same
            // session, word and settings logic.
            parseProfileRecord(profileSession, val, sessionLogic);
        }
    }
        #endregion
}
