/*
 * Decodes the card data block of three sleep-device format versions into therapy sessions by
 * filling the override hooks of its base factory: the device data source, the positions of the
 * profile, histogram and detailed-data control blocks, the bit fields of a 16-bit profile word,
 * and decoders for pressure, leak, respiratory, snore, settings-change and transition words.
 * Relative times are chained through each session's LastEventRelativeTime; the bool the record
 * decoders return tells the next decoder whether the 30-unit step for the current record has
 * already been taken. CreateTrendSession reads two-byte usage words up to the first summary marker
 * byte, then unpacks one bit-packed summary whose layout depends on the version and therapy mode.
 * MergeDeviceModes copies trend modes onto profile sessions that have the same start time.
 */
#region Using Directives

using System;
using Encore.Utilities;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.Base;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;
#endregion

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance.SleepCDB
{
    /// <summary>
    /// Handles the three card data block versions SleepXPaP, SleepXPaP2 and SleepXPaP3; other
    /// versions are rejected wherever the version is checked, and the version-2 and version-3 paths
    /// share the same trend layout.
    /// </summary>
    public class SleepXPaPCDBFactory : SleepDeviceDataFactory
    {
        /// <summary>
        /// The version is passed to the base constructor and read back here as cdbVersion, which
        /// later selects the data source, the trend layout and whether settings types 10 to 12 are
        /// accepted.
        /// </summary>
        public SleepXPaPCDBFactory(uint CDBVersion) :
            base(CDBVersion)
        {
        }

        protected override DeviceDataSource ParsingDeviceDataSource
        {
            get
            {
                // The 255 start value is never returned, because every case that does not assign a
                // real source ends in the throw.
                DeviceDataSource value = (DeviceDataSource)255;
                switch (this.cdbVersion)
                {
                    case CardDataBlockVersion.SleepXPaP:
                        value = DeviceDataSource.AdvancedComplianceBasicSleepXPaP;
                        break;
                    case CardDataBlockVersion.SleepXPaP2:
                        value = DeviceDataSource.AdvancedComplianceBasicSleepXPaPE;
                        break;
                    case CardDataBlockVersion.SleepXPaP3:
                        value = DeviceDataSource.AdvancedComplianceBasicSleepXPaPW;
                        break;
                    default:
                        // A version outside the three handled ones makes CreateTrendSession fail
                        // as soon as it reads this property.
                        throw new InvalidSmartcardFormatException("Unrecognized device data source format");
                }
            return value;
            }
        }
        /// <summary>
        /// Byte offsets relative to DDCBlockStart. Each control block has a 1-byte valid flag, two
        /// 2-byte fields and a 1-byte BCC, so the three blocks take 6 bytes each and copy #2 of
        /// each starts 6 bytes after copy #1. Only the #1 offsets are read by createDDCB.
        /// </summary>
        private enum SleepDetailDataBlockLayoutv0
            : int
        {
            pcb1ValidFlag = 2,	//    Valid Profile Control Block #1 Flag    1 byte
            pcb1HeadPtr = 3,	//    Profile Control Block #1 Head Pointer    2 byte
            pcb1TailPtr = 5,	//    Profile Control Block #1 Tail Pointer    2 byte
            pcb1BCC = 7,	//    Profile Control Block #1 BCC    1 byte
            pcb2ValidFlag = 8,	//    Valid Profile Control Block #2 Flag    1 byte
            pcb2HeadPtr = 9,	//    Profile Control Block #2 Head Pointer    2 byte
            pcb2TailPtr = 11,	//    Profile Control Block #2 Tail Pointer    2 byte
            pcb2BCC = 13,	//    Profile Control Block #2 BCC    1 byte
            hcb1ValidFlag = 14,	//    Valid Histogram Control Block #1 Flag    1 byte
            hcb1HeadPtr = 15,	//    Histogram  Control Block #1 Head Pointer    2 byte
            hcb1NumItems = 17,	//    Number of Valid Histogram Elements    2 byte
            hcb1BCC = 19,	//    Histogram Control Block #1 BCC    1 byte
            hcb2ValidFlag = 20,	//    Valid Histogram Control Block #2 Flag    1 byte
            hcb2HeadPtr = 21,	//    Histogram  Control Block #2 Head Pointer    2 byte
            hcb2NumItems = 23,	//    Number of Valid Histogram Elements    2 byte
            hcb2BCC = 25,	//    Histogram Control Block #2 BCC    1 byte
            fccb1ValidFlag = 26,	//    Valid Detailed Data Compliance Block #1 Flag    1 byte
            fccb1HeadPtr = 27,	//    Detailed Data Compliance Block #1 Head Pointer    2 byte
            fccb1TailPtr = 29,	//    Detailed Data Compliance Block #1 Tail Pointer    2 byte
            fccb1BCC = 31,	//    Detailed Data Compliance Block #1 BCC    1 byte
            fccb2ValidFlag = 32,	//    Valid Detailed Data Compliance Block #2 Flag    1 byte
            fccb2HeadPtr = 33,	//    Detailed Data Compliance Block #2  Head Pointer    2 byte
            fccb2TailPtr = 35,	//    Detailed Data Compliance Block #2 Tail Pointer    2 byte
            fccb2BCC = 37	//    Detailed Data Compliance Block #2 BCC    1 byte
        };

        #region Template Methods
        /// <summary>
        /// Fills the detail data block header: the base reads the common part, then the profile,
        /// histogram and detailed-data control blocks are read from their #1 copies, their data
        /// pointers are moved from block-relative to absolute positions, and fixed address ranges
        /// are set on each block.
        /// </summary>
        public override void createDDCB(DetailDataBlock sddcb, byte[] data, int DDCBlockStart)
        {
            // The version is set before the base call so the base sees version 0 while it reads
            // the shared header.
            sddcb.Version = 0;

            base.createDDCB(sddcb, data, DDCBlockStart);

            sddcb.PCB = new SubControlBlock(DetailDataBlock.SubBlockType.PCB);
            // The flag offset and the BCC offset bound the 6 bytes of the control block; with
            // DDCBlockStart 0x100 this reads from 0x102 to 0x107.
            getSubControlBlock(sddcb.PCB, data, (int)SleepDetailDataBlockLayoutv0.pcb1ValidFlag + DDCBlockStart, (int)SleepDetailDataBlockLayoutv0.pcb1BCC + DDCBlockStart);

            sddcb.HCB = new HistogramControlBlock();
            getHistogramControlBlock(sddcb.HCB, data, (int)SleepDetailDataBlockLayoutv0.hcb1ValidFlag + DDCBlockStart, (int)SleepDetailDataBlockLayoutv0.hcb1BCC + DDCBlockStart);

            sddcb.FCCB = new SubControlBlock(DetailDataBlock.SubBlockType.FCCB);
            getSubControlBlock(sddcb.FCCB, data, (int)SleepDetailDataBlockLayoutv0.fccb1ValidFlag + DDCBlockStart, (int)SleepDetailDataBlockLayoutv0.fccb1BCC + DDCBlockStart);

            // per CDB documentation we need to add the DDCBlockStart pointer to all the block locations corresponding to the DetailData
            sddcb.PCB.BeginData += (uint)DDCBlockStart;
            // Begin pointers get the block start added and end pointers get one less, so with
            // DDCBlockStart 0x100 a head of 0x20 becomes 0x120 and a tail of 0x80 becomes 0x17F.
            // The histogram block holds a head pointer and an item count rather than a tail, so
            // only its BeginData is moved.
            sddcb.PCB.EndData += (uint)(DDCBlockStart - 1);
            sddcb.HCB.BeginData += (uint)DDCBlockStart;
            sddcb.FCCB.BeginData += (uint)DDCBlockStart;
            sddcb.FCCB.EndData += (uint)(DDCBlockStart - 1);

            // The three address ranges follow one another without gaps: histogram 0x00D8 to
            // 0x11D9, profile 0x11DA to 0x530B, detailed data 0x530C to 0x7FFF. Changing one bound
            // without the neighbouring one opens a gap or an overlap.
            sddcb.PCB.BlockLoBoundary = 0x11da;
            sddcb.PCB.BlockHiBoundary = 0x530B;
            sddcb.HCB.BlockLoBoundary = 0x00D8;
            sddcb.HCB.BlockHiBoundary = 0x11d9;
            sddcb.FCCB.BlockLoBoundary = 0x530C;
            sddcb.FCCB.BlockHiBoundary = 0x7FFF;
        }

        protected override uint ProfileStopEvent
        {
            // All 16 bits set; this word also has top nibble 15, the same nibble
            // settingsChangeRecord checks.
            get { return 0xFFFF; }
        }

        /// <summary>
        /// Leak field: mask 0x0F with shift 6 covers bits 6 to 9 of the 16-bit profile word, giving
        /// raw values 0 to 15.
        /// </summary>
        protected override uint LeakMask
        {
            get { return 0x000F; }
        }

        protected override int LeakShift
        {
            get { return 6; }
        }

        /// <summary>
        /// Event field: mask 0x0F with shift 2 covers bits 2 to 5, giving codes 0 to 15 for
        /// parseEvent.
        /// </summary>
        protected override uint EventMask
        {
            get { return 0x000F; }
        }

        protected override int EventShift
        {
            get { return 2; }
        }

        /// <summary>
        /// Snore field: mask 0x03 with shift 0 covers bits 0 and 1, giving 0 to 3, and
        /// mapSnoreEvents handles every non-zero value.
        /// </summary>
        protected override uint SnoreMask
        {
            get { return 0x0003; }
        }

        protected override int SnoreShift
        {
            get { return 0; }
        }

        /// <summary>
        /// Pressure field: mask 0x3F with shift 10 covers bits 10 to 15, so the pressure, leak,
        /// event and snore fields tile the 16-bit word without overlap.
        /// </summary>
        protected override uint PressureMask
        {
            get { return 0x003F; }
        }

        protected override int PressureShift
        {
            get { return 10; }
        }

        /// <summary>
        /// True when the top nibble of the word is 11, 12, 13 or 14, the four nibbles
        /// parseTransitionChange maps to state changes. Example: 0xC123 has top nibble 12, so
        /// transition2 is 0 and the result is true.
        /// </summary>
        protected override bool transitionRecord(uint val)
        {
            // The subtraction is unsigned, so any other nibble wraps to a large non-zero value
            // instead of going negative; only an exact zero counts as a match.
            uint transition1 = (val & 0xF000) - (11 * 0x1000);
            uint transition2 = (val & 0xF000) - (12 * 0x1000);
            uint transition3 = (val & 0xF000) - (13 * 0x1000);
            uint transition4 = (val & 0xF000) - (14 * 0x1000);

            bool rtValue = (transition1 == 0) || (transition2 == 0) || (transition3 == 0) || (transition4 == 0);

            return rtValue;
        }

        /// <summary>
        /// A word is a settings change only when its top nibble is 15, which keeps it apart from
        /// the nibbles 11 to 14 matched by transitionRecord.
        /// </summary>
        protected override bool settingsChangeRecord(uint val)
        {
            uint state = (val & 0xF000);

            return (state == (15 * 0x1000));
        }

        /// <summary>
        /// Decodes a settings-change word: bits 6 to 9 give the setting type and bits 0 to 5 the
        /// value. Example: 0x0290 gives type 10 and value 16, which becomes a MinTherapyPressure
        /// event of 4 + 16 × 0.5 = 12.0, allowed only for SleepXPaP2 and SleepXPaP3.
        /// </summary>
        protected override void parseSettingsChange(TherapySession profileSession, uint encodedSettings, UniqueSettingsEventLogic settingsLogic)
        {
            uint settingType = (encodedSettings >> 6) & 0x0F;

            SettingsChangeEventType setChangeEventType;
            float val;
            uint encodedValue = encodedSettings & 0x3F;

            // setting types 10 (min therapy pressure), 11 (max therapy pressure) and 12 (mode)
            // are only expected for CDB versions 8 and 13
            if (settingType == 10 || settingType == 11 || settingType == 12)
            {
                // Types 10 to 12 in a SleepXPaP data block stop the whole parse with a format
                // exception.
                if (cdbVersion != CardDataBlockVersion.SleepXPaP2 && cdbVersion != CardDataBlockVersion.SleepXPaP3)
                {
                    throw new InvalidSmartcardFormatException("CDB - Unexpected setting in profile.");
                }
                if (settingType == 10 || settingType == 11)
                {
                    setChangeEventType = (settingType == 10) ? SettingsChangeEventType.MinTherapyPressure : SettingsChangeEventType.MaxTherapyPressure;
                    val = getPressureSettingHalfCMRes(encodedValue);
                }
                else
                {
                    // A mode setting changes the session's TherapyMode and adds no event, which is
                    // why it returns before the event code below; an encoded value from 9 up makes
                    // getTherapyMode throw.
                    profileSession.TherapyMode = getTherapyMode(encodedValue);
                    return;
                }
            }
            else
            {
                // Every type from 0 to 9 maps to an event type and uses the half-centimetre
                // pressure scale; types 13 to 15 throw.
                switch (settingType)
                {
                    case 0:
                        setChangeEventType = SettingsChangeEventType.Ramp;	//	Ramp Setting
                        break;
                    case 1:
                        setChangeEventType = SettingsChangeEventType.RampStartTime;	//	Ramp Start Time
                        break;
                    case 2:
                        setChangeEventType = SettingsChangeEventType.MinEPAPMask;	//	Min EPAP Mask/Snap
                        break;
                    case 3:
                        setChangeEventType = SettingsChangeEventType.MinIPAPMask;	//	Min IPAP Mask/Snap
                        break;
                    case 5:
                        setChangeEventType = SettingsChangeEventType.MinEPAPTubing;	//	Min EPAP Tubing
                        break;
                    case 4:
                        setChangeEventType = SettingsChangeEventType.MaxEPAPMask;	//	Max EPAP Mask/Snap
                        break;
                    case 6:
                        setChangeEventType = SettingsChangeEventType.MaxIPAPMask;	//	Max IPAP Mask/Snap
                        break;
                    case 7:
                        setChangeEventType = SettingsChangeEventType.MaxIPAPTubing;	//	Max IPAP Tubing
                        break;
                    case 8:
                        setChangeEventType = SettingsChangeEventType.CPAPMask;	//	CPAP Mask/Snap 
                        break;
                    case 9:
                        setChangeEventType = SettingsChangeEventType.CPAPTubing;	//	CPAP Tubing
                        break;
                    default:
                        throw new InvalidSmartcardFormatException("CDB - Unexpected setting in profile.");
                }
                val = getPressureSettingHalfCMRes(encodedValue);
            }
            // The event gets a time offset of 0 from the session's last relative time, so it
            // shares the time of the record before it.
            SettingsChangeEvent e =
                new SettingsChangeEvent(setChangeEventType, DeviceEvent.CalcRelativeTime(profileSession.LastEventRelativeTime, 0), val);

            // The event goes both to the settings logic, which parseTransitionChange later hands
            // to AddSettingsToSession on a RampToFull transition, and straight into the session.
            settingsLogic.AddSetting(e);

            profileSession.AddEvent(e);
        }

        // used for pressures in CPAP mode - 4 => 4cmh20 in 0.5 increments
        private static float getPressureSettingHalfCMRes(uint pressure)
        {
            // Result is 4 + value × 0.5; a 6-bit value from 0 to 63 gives 4.0 to 35.5, and 12
            // gives 10.0.
            float rtVal = 4.0f;
            rtVal += pressure * 0.5f;
            return rtVal;
        }


        /// <summary>
        /// Decodes a transition word: the top nibble picks the state change, bits 0 to 10 give the
        /// time step, and bit 11 makes the step count in units of 60. Example: 0xB805 has nibble
        /// 11, time 5 and bit 11 set, so a BeginPressureOS event is placed 300 after the last
        /// relative time.
        /// </summary>
        protected override void parseTransitionChange(TherapySession session, uint transitionVal, UniqueSettingsEventLogic settingsLogic)
        {
            uint transitionTime = (transitionVal & 0x07FF); // in minutes or seconds
            // 0x0800 is bit 11, and shifting it down by 0xB (11) leaves 0 or 1.
            bool isTransLongTerm = (((transitionVal & 0x0800) >> 0xb) == 1);

            TimeSpan relativeTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, isTransLongTerm ? transitionTime * 60 : transitionTime);
            // If the top nibble is not 11 to 14, none of the cases assign a type, and the event
            // below is still added with this cast 255 type.
            StateChangeEventType setChangeEventType = (StateChangeEventType)255; // using 0xFF for a cat default


            switch (transitionVal >> 12)
            {
                case 12:
                    // Nibble 12 yields two events at the same time: RampToFull is added first,
                    // then RampOut after the switch.
                    setChangeEventType = StateChangeEventType.RampOut;
                    // add an additional event here
                    StateChangeEvent rampEndEvent = new StateChangeEvent(StateChangeEventType.RampToFull, relativeTime);
                    session.AddEvent(rampEndEvent);
                    break;
                case 11:
                    setChangeEventType = StateChangeEventType.BeginPressureOS;
                    break;
                case 13:
                    setChangeEventType = StateChangeEventType.EndPressureOS;
                    break;
                case 14:
                    setChangeEventType = StateChangeEventType.RampToFull;
                    // The settings logic is null when the word comes from the trend log through
                    // parseUsageRecord, so collected settings are applied to the session only for
                    // profile records.
                    if (settingsLogic != null)
                    {
                        settingsLogic.AddSettingsToSession(session, relativeTime);
                    }
                    break;
            }
            StateChangeEvent e = new StateChangeEvent(setChangeEventType, relativeTime);
            session.AddEvent(e);
        }

	    // used for CPAP mode pressures in the following region; 0 => 4cmh20, 21 => 25cmh20 with 1 cmh20 steps
        private static float getPressureVal(uint encodedPressureVal)
        {
            // Maps codes 0 to 21 to whole pressures 4 to 25 in steps of 1, so code 6 gives 10.0
            // and code 22 or higher throws. The byte cast cannot lose data because the sum never
            // exceeds 25.
            float interpPressureValDecrem2 = 0;
            // per libre track CDB implementation instructions we are dealing with a couple of pressure ranges with different stepping values
            // 4.0 - 25.0 pressure range
            // for each LSB step by 1
            if (encodedPressureVal >= 0 && encodedPressureVal <= 21)
            {
                interpPressureValDecrem2 = (byte)(encodedPressureVal + 4);
            }
            else
            {
                throw new InvalidSmartcardFormatException("CDB - unexpected pressure value in profile");
            }

            // truncation to SateChangeEvent.pressure is intentional
            return (float)(interpPressureValDecrem2);
        }

        /// <summary>
        /// Decodes the pressure field: bit 0 gives the flex direction and the other bits the
        /// pressure code. Example: field 13 (binary 1101) gives FromFlex with code 6, so pressure
        /// 10.0. A 6-bit field shifted right leaves codes 0 to 31, and codes 22 to 31 throw in
        /// getPressureVal.
        /// </summary>
        protected override bool parsePressure(bool updatedRelTime, TherapySession profileSession, uint encodedPressureVal)
        {
            bool updateRelTimeTemp = updatedRelTime;

            // check the small fraction LSB for a flex event
            bool flexDir = ((encodedPressureVal & 0x0001) == 1);
            PressureChangeEventType type = flexDir ? PressureChangeEventType.FromFlex : PressureChangeEventType.ToFlex;

            // The event moves 30 past the last relative time only when nothing earlier in this
            // record has already done so; otherwise it uses an offset of 0.
            PressureChangeEvent pressureEvent = new PressureChangeEvent(type, DeviceEvent.CalcRelativeTime(profileSession.LastEventRelativeTime, (uint)(updateRelTimeTemp ? 0 : 30)),
                                                                        getPressureVal(encodedPressureVal >> 1 /* the fractional LSB have been accounted for, use remaining bits for val - right shift */));

            profileSession.AddEvent(pressureEvent);
            // Always returns true so later decoders of the same record do not advance the time
            // again.
            updateRelTimeTemp = true;

            return updateRelTimeTemp;
        }

        /// <summary>
        /// Turns the leak field into a smoothed leak value of field × 7 + 4, so 3 gives 25 and the
        /// 4-bit maximum of 15 gives 109, which fits in a short. Time handling and the returned
        /// flag work the same as in parsePressure.
        /// </summary>
        protected override bool parseLeak(bool updatedRelTime, TherapySession profileSession, uint leakVal)
        {
            bool updateRelTimeTemp = updatedRelTime;

            short interpLeakVal = (short)((leakVal * 7) + 4);
            FlowEvent flowEvent = new FlowEvent(FlowEventType.SmoothedLeakUpdate, DeviceEvent.CalcRelativeTime(profileSession.LastEventRelativeTime, (uint)(updateRelTimeTemp ? 0 : 30)), interpLeakVal);
            profileSession.AddEvent(flowEvent);

            updateRelTimeTemp = true;
            return updateRelTimeTemp;
        }

        /// <summary>
        /// Event codes 13 and 14 are ramp endings and become state changes instead of respiratory
        /// events.
        /// </summary>
        private static bool IsRampTransitionEvent(uint eventVal)
        {
            return ((eventVal == 13) || (eventVal == 14));
        }

        /// <summary>
        /// Only called after IsRampTransitionEvent has returned true, so the throwing default is
        /// reached only if the two methods stop agreeing.
        /// </summary>
        private static StateChangeEventType mapRampEvent(uint eventVal)
        {
            StateChangeEventType retVal;
            switch (eventVal)
            {
                case 13: // end pressure ramp - to actual pressure
                    retVal = StateChangeEventType.EndRampToActualPressure;
                    break;
                case 14: // end pressure ramp - to min pressure
                    retVal = StateChangeEventType.EndRampToMinPressure;
                    break;
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected event in profile");
            }
            return retVal;
        }

        /// <summary>
        /// Codes 1 to 6 are respiratory events; 7 to 12 and 15 throw, which stops the whole parse.
        /// </summary>
        private static TherapyEventType mapTherapyEvents(uint eventVal)
        {
            TherapyEventType retVal;
            switch (eventVal)
            {
                case 1:
                    retVal = TherapyEventType.CSR;
                    break;
                case 2:
                    retVal = TherapyEventType.FlowLimitation;
                    break;
                case 3:
                    retVal = TherapyEventType.Hypopnea;
                    break;
                case 4:
                    retVal = TherapyEventType.LargeLeak;
                    break;
                case 5:
                    retVal = TherapyEventType.Apnea;
                    break;
                case 6:
                    retVal = TherapyEventType.VSDelimitAppliedPressure;
                    break;
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected event in profile");
            }
            return retVal;
        }

        /// <summary>
        /// Covers every non-zero value of the 2-bit snore field; parseEvent never passes 0.
        /// </summary>
        private static TherapyEventType mapSnoreEvents(uint snoreVal)
        {
            TherapyEventType retVal;
            switch (snoreVal)
            {
                case 1:
                    retVal = TherapyEventType.MildSnoring;
                    break;
                case 2:
                    retVal = TherapyEventType.ModerateSnoring;
                    break;
                case 3:
                    retVal = TherapyEventType.SevereSnoring;
                    break;
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected event in profile");
            }
            return retVal;
        }

        /// <summary>
        /// Decodes the event and snore fields of one profile word. Ramp endings are added like
        /// pressure and leak events, with offset 30 only if the record has not yet advanced the
        /// time. Respiratory and snore events use offset -30 when the time was already advanced,
        /// otherwise 0, and are added without changing the session's last relative time.
        /// </summary>
        protected override bool parseEvent(bool updatedRelTime, TherapySession profileSession, uint eventVal, uint snoreVal)
        {
            bool updateRelTimeTemp = updatedRelTime;

            // eventVal will be 0 if no active event is encoded
            // see libre track advanced compliance CDB implementation guide, page 19

            if (eventVal != 0)
            {
                if (IsRampTransitionEvent(eventVal))
                {
                    // AddEvent is used here, as for pressure, so a ramp ending can move the
                    // session's last relative time.
                    StateChangeEvent stateEvent = new StateChangeEvent(mapRampEvent(eventVal), DeviceEvent.CalcRelativeTime(profileSession.LastEventRelativeTime, updateRelTimeTemp ? 0 : 30));
                    profileSession.AddEvent(stateEvent);
                }
                else	// works for respiratory events only
                {
                    // NOTE : we are carrying the assumption that apneas are logged AFTER hypopneas / unsure if we need to check for this
                    // we also assume that events (parsed from the detail data block set may co-occur a respiratory event) represented on
                    // bits 3:0 of the respiratory record word from CDB are not logged as distinct events 
                    // to handle this we should enforce strict ordering such that... event timelines do not
                    // switch between act / deact events of a given value for a given time.
                    // we are working around this as well while constructing ExtendedEventCountStat in code (see ModePressureStatsCategory.cs), but this workaround may not 
                    // generalize to other event types.
                    TherapyEvent therapyEvent = new TherapyEvent(mapTherapyEvents(eventVal),
                            DeviceEvent.CalcRelativeTime(profileSession.LastEventRelativeTime, updateRelTimeTemp ? -30 : 0));
                    // Adding without adjustment keeps LastEventRelativeTime unchanged, so a snore
                    // event from the same word is timed against the same base.
                    profileSession.AddWithoutAdjustingRelativeTime(therapyEvent);
                }
                updateRelTimeTemp = true;
            }

            if (snoreVal != 0)
            {
                // Snore uses the flag as updated by the event field, so with an event present the
                // snore event also gets the -30 offset.
                TherapyEvent therapyEvent = new TherapyEvent(mapSnoreEvents(snoreVal), DeviceEvent.CalcRelativeTime(profileSession.LastEventRelativeTime, updateRelTimeTemp ? -30 : 0));

                profileSession.AddWithoutAdjustingRelativeTime(therapyEvent);

                updateRelTimeTemp = true;
            }

            // Returns true if any of the earlier decoders or this one recorded an event; false
            // only when both fields are 0 and the flag came in false.
            return updateRelTimeTemp;
        }

        protected override byte TrendSummaryCode
        {
            // CreateTrendSession treats a byte equal to 0xFF as the start of the trend summary and
            // any other byte as the first of a two-byte usage word.
            get { return 0xFF; }
        }

        // XPaP hardware/software combo should have the 4-bit therapy coding
        private static TherapyModes getTherapyMode(uint therapyMode)
        {
            // Codes 0 to 8 map to a mode, with code 6 AutoCFLEX and code 7 AutoBiFLEX; codes from
            // 9 up throw. Trend parsing reads this from a 4-bit field, while parseSettingsChange
            // passes a 6-bit value.
            TherapyModes retVal;
            switch (therapyMode)
            {
                case 0x0:
                    retVal = TherapyModes.CPAP;
                    break;
                case 0x1:
                    retVal = TherapyModes.BIPAP;
                    break;
                case 0x2:
                    retVal = TherapyModes.CFLEX;
                    break;
                case 0x3:
                    retVal = TherapyModes.BiFLEX;
                    break;
                case 0x4:
                    retVal = TherapyModes.AutoCPAP;
                    break;
                case 0x5:
                    retVal = TherapyModes.AutoBiPAP;
                    break;
                case 0x7:
                    retVal = TherapyModes.AutoBiFLEX;
                    break;
                case 0x6:
                    retVal = TherapyModes.AutoCFLEX;
                    break;
                case 0x8:
                    retVal = TherapyModes.CPAPautoCSLEEP;
                    break;
                default:
                    throw new InvalidSmartcardFormatException("CDB - unexpected mode in Trend");
            }
            return retVal;
        }

        // NUnit helper stub for US198 - very localized to this source file (private/friend access level)
        public void nunitParseTrendSummary(RawSession rawSession, int index, TherapySession trendSession)
        {
            // Public wrapper that runs the SleepXPaP trend layout directly on one record, whatever
            // cdbVersion is.
            parseTrendSummary(rawSession, index, trendSession);
        }

        /// <summary>
        /// Reads the SleepXPaP summary bits from index: mode in bits 0 to 3, two 10-bit minute
        /// counts in bits 4 to 23, two 4-bit indices in 24 to 31, six 8-bit values in 32 to 79, and
        /// a 12-bit apnea count in 80 to 91, then passes bit 92 on to the mode-specific settings.
        /// </summary>
        protected override void parseTrendSummary(RawSession rawSession, int index, TherapySession trendSession)
        {
            int bp = 0;	// bit pointer
            int bs = 4;	// bit span
            uint value = rawSession.extractBits(index, bp, bs);
            // The mode is decoded first because it is needed both for the session and for choosing
            // the settings layout later, and an unknown mode throws before anything is stored.
            TherapyModes newMode = getTherapyMode(value);
            trendSession.TherapyMode = newMode;
            bp = bp + bs;

            SleepTrendSummary trendSummary = new SleepTrendSummary(newMode);

            bs = 10;

            // A 10-bit count gives up to 1023 minutes.
            trendSummary.MinutesVarBreathing = TimeSpan.FromMinutes((double)rawSession.extractBits(index, bp, bs));
            bp = bp + bs;

            trendSummary.MinutesLargeLeak = TimeSpan.FromMinutes((double)rawSession.extractBits(index, bp, bs));
            bp = bp + bs;

            bs = 4;

            trendSummary.NRAHIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.FlowLimitationIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;

            bs = 8;

            trendSummary.SevereSnoringIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.HypopneaIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.ApneaIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.NinetyPctLeak = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.AvgLeak = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.MaxLeak = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;

            bs = 12;

            uint apneaSecs = rawSession.extractBits(index, bp, bs);
            // The 12-bit count is in units of 6 seconds: 100 gives 600 seconds and the maximum of
            // 4095 gives 24570 seconds.
            trendSummary.SecondsApnea = TimeSpan.FromSeconds(6 * apneaSecs);
            bp = bp + bs;

            // parse additional settings
            parseAdditionalSettings(trendSummary, index, bp, rawSession);

            // The summary is attached only after every field is read, so an exception part-way
            // leaves the session without a summary but with TherapyMode already set.
            trendSession.AddStatistics(trendSummary);
        }

        /// <summary>
        /// Builds one trend session: an empty raw session or a bad timestamp throws, then usage
        /// words are decoded in order until the first summary marker, and the summary is read with
        /// the layout for cdbVersion.
        /// </summary>
        protected override TherapySession CreateTrendSession(RawSession rawSession)
        {
            TherapySession trendSession = null;
            if (rawSession.IsEmpty)
            {
                throw new InvalidSmartcardFormatException("CDB: Trend Log Empty");
            }

            try
            {
                // ArgumentOutOfRangeException from the date conversion is turned into a format
                // exception with the original kept as inner exception; other exceptions pass
                // through.
                DateTime timeStamp = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);

                trendSession = new TherapySession(timeStamp);
                trendSession.DataSource = this.ParsingDeviceDataSource;
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", e);
            }

            int index = 0;
            byte usage;
            byte TrendSummaryCodeVal = TrendSummaryCode;
            // getByte returns false at the end of the data, so a session with no marker ends after
            // its last usage word, with events but no summary or mode.
            while (rawSession.getByte(index, out usage))
            {
                // On the marker the summary bits start 5 bytes after the marker byte. Example:
                // bytes B0 05 FF ... give one usage word at index 0 and a summary read from index
                // 7.
                if (usage == TrendSummaryCodeVal)
					// correcting increment from reverse engineered 3 bytes to up-to-spec 5 bytes - see mantis 169
                    index = index + 5;
                else
                {
                    // Any other byte starts a two-byte usage word, and a missing second byte makes
                    // parseUsageRecord throw.
                    parseUsageRecord(rawSession, index, trendSession);
                    index = index + 2;
                    continue;
                }

                // just parse in order for as many records that are available
                switch (this.cdbVersion)
                {
                    case CardDataBlockVersion.SleepXPaP:
                        parseTrendSummary(rawSession, index, trendSession);
                        break;
                    case CardDataBlockVersion.SleepXPaP2:
                        parseTrendSummaryCDB8(rawSession, index, trendSession);
                        break;
                    case CardDataBlockVersion.SleepXPaP3:
                        parseTrendSummaryCDB8(rawSession, index, trendSession);
                        break;
                    default:
                        throw new InvalidSmartcardFormatException("CDB : CDB Version not set during parsing");
                }
                // Only the first summary is parsed; bytes after it are ignored.
                break;
            }
            return trendSession;
        }

        /// <summary>
        /// Reads the SleepXPaP2 and SleepXPaP3 summary: the same fields as parseTrendSummary up to
        /// bit 55, then three 7-bit leak values in 56 to 76, the 12-bit apnea count in 77 to 88, a
        /// 3-bit humidifier setting in 89 to 91 and a 4-bit ramp activation in 92 to 95, so mode
        /// settings start at bit 96.
        /// </summary>
        protected static void parseTrendSummaryCDB8(RawSession rawSession, int index, TherapySession trendSession)
        {

            int bp = 0;	// bit pointer
            int bs = 4;	// bit span
            uint encodedMode = rawSession.extractBits(index, bp, bs);
            TherapyModes tdata50trendMode = getTherapyMode(encodedMode);
            trendSession.TherapyMode = tdata50trendMode;
            bp = bp + bs;

            SleepTrendSummary2 trendSummary = new SleepTrendSummary2(tdata50trendMode);

            bs = 10;

            trendSummary.MinutesVarBreathing = TimeSpan.FromMinutes((double)rawSession.extractBits(index, bp, bs));
            bp = bp + bs;

            trendSummary.MinutesLargeLeak = TimeSpan.FromMinutes((double)rawSession.extractBits(index, bp, bs));
            bp = bp + bs;

            bs = 4;

            trendSummary.NRAHIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.FlowLimitationIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            bs = 8;

            trendSummary.SevereSnoringIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.HypopneaIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.ApneaIndex = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            bs = 7;

            // The leak values here are 7 bits wide, so they range 0 to 127 instead of the 0 to 255
            // of the first-version layout.
            trendSummary.NinetyPctLeak = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.AvgLeak = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;
            trendSummary.MaxLeak = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;

            bs = 12;

            uint apneaSecs = rawSession.extractBits(index, bp, bs);
            trendSummary.SecondsApnea = TimeSpan.FromSeconds(6 * apneaSecs);
            bp = bp + bs;

            bs = 3;

            trendSummary.HumidifierSetting = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;

            bs = 4;

            trendSummary.RampActivation = rawSession.extractBits(index, bp, bs);
            bp = bp + bs;

            // parse additional settings
            if (tdata50trendMode == TherapyModes.CPAPautoCSLEEP)
            {
                // Mode code 8 has no case of its own in parseAdditionalSettingsCDB8, so it is read
                // with the AutoCFLEX layout here.
                parseAutoCFLEXAdditionalSettingsCDB8And13(trendSummary, index, bp, rawSession);
            }
            else
            {
                parseAdditionalSettingsCDB8(trendSummary, index, bp, rawSession);
            }

            trendSession.AddStatistics(trendSummary);
        }

	    // non 1/10 cm h20 pressures occur, mask based CPAP is one, must be read with cdb v004 dependent parser (private overlaoded function) 
        private static void parseAdditionalSettings(SleepTrendSummary trendSummary, int index, int BS, RawSession rawSession)
        {
            // Modes with no case here, such as CPAPautoCSLEEP, add no pressure settings to the
            // summary. BS arrives as bit 92.
            TherapyModes mode = trendSummary.TherapyMode;

            switch (mode)
            {
                case TherapyModes.CPAP:
                case TherapyModes.CFLEX:
                    parseCPAPAdditionalSettings(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.BIPAP:
                case TherapyModes.BiFLEX:
                    parseBILEVELAdditionalSettings(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.AutoCPAP:
                case TherapyModes.AutoCFLEX:
                    parseAutoCPAPAdditionalSettings(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.AutoBiPAP:
                case TherapyModes.AutoBiFLEX:
                    parseAutoBILEVELAdditionalSettings(trendSummary, index, BS, rawSession);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Picks the settings reader for the mode; the readers share fixed slots from bit 96: min
        /// and max pressure at 96 and 102, a 4-bit flex setting at 108, and 8-bit values from bit
        /// 112. Modes with no case add nothing.
        /// </summary>
        private static void parseAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int BS, RawSession rawSession)
        {
            TherapyModes mode = trendSummary.TherapyMode;

            switch (mode)
            {
                case TherapyModes.CFLEX:
                    parseCFlexAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.CPAP:
                    parseCPAPAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.BiFLEX:
                    parseBIFLEXAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.BIPAP:
                    parseBILEVELAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.AutoCFLEX:
                    parseAutoCFLEXAdditionalSettingsCDB8And13(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.AutoCPAP:
                    parseAutoCPAPAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.AutoBiFLEX:
                    parseAutoBIFLEXAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                case TherapyModes.AutoBiPAP:
                    parseAutoBILEVELAdditionalSettingsCDB8(trendSummary, index, BS, rawSession);
                    break;
                default:
                    break;
            }
        }

        // 1/10 cmH2O 4-24cmH2O converter to cmH2O values
        static private float getPressureSettingTenthCMRes(uint pressureCoding)
        {
            // Result is 4 + value × 0.1; 60 gives 10.0 and the 8-bit maximum of 255 gives 29.5.
            float interpPressureValTenth = 4.0f;
            interpPressureValTenth += (pressureCoding * 0.1f);
            return interpPressureValTenth;
        }

        private static void parseCPAPAdditionalSettings(SleepTrendSummary trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy


            // parse out the CPAP pressure for CPAP
            int BS = inBS + 12;

            int span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.LastCPAPpressure = getPressureSettingTenthCMRes(encvalue);
        }

        private static void parseBILEVELAdditionalSettings(SleepTrendSummary trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the EPAP pressure for BILEVEL
            int BS = inBS + 12;

            int span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.LastEPAPpressure = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.LastIPAPpressure = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Reads two 6-bit half-centimetre settings at bits 92 to 103, then four 8-bit
        /// tenth-centimetre pressures at 104 to 135: min titrated, max titrated, 90th percentile
        /// and average.
        /// </summary>
        private static void parseAutoCPAPAdditionalSettings(SleepTrendSummary trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the APAP setting for CPAP
            int BS = inBS;

            // 1/2 cmH2O 4-24cmH2O coding
            int span = 6;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.OverallMinAPAPsetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.OverallMaxAPAPsetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            span = 8;


            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinTitratedCPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedCPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.NinetyPctPressure = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.AveragePressure = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Same bit positions as the auto CPAP reader, filling EPAP and IPAP fields instead: 6-bit
        /// min EPAP and max IPAP, then max titrated EPAP and IPAP and the 90th-percentile EPAP and
        /// IPAP.
        /// </summary>
        private static void parseAutoBILEVELAdditionalSettings(SleepTrendSummary trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the shared min EPAP and max IPAP 
            int BS = inBS;

            int span = 6;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinEPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxIPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedEPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedIPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.ninetyPctEPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.ninetyPctIPAP = getPressureSettingTenthCMRes(encvalue);

        }

        /// <summary>
        /// With BS at 96 the 4-bit flex setting comes from bits 108 to 111 and the CPAP pressure
        /// from 112 to 119.
        /// </summary>
        private static void parseCFlexAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint setting;
            // start at index 16 b
            int BS = inBS + 12;
            int span = 4;
            setting = rawSession.extractBits(index, BS, span);
            trendSummary.FlexSetting = setting;
            // start at 20th b
            BS = BS + span;
            span = 8;
            // parse out the CPAP pressure for CPAP
            setting = rawSession.extractBits(index, BS, span);
            // Only CPAPSetting is filled here; the other pressure fields of the summary are left
            // as they were.
            trendSummary.CPAPSetting = getPressureSettingTenthCMRes(setting);
        }

        /// <summary>
        /// Reads the CPAP pressure from bits 112 to 119 when BS arrives as 96, the same slot CFLEX
        /// uses after its flex setting.
        /// </summary>
        private static void parseCPAPAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the CPAP pressure for CPAP
            int BS = inBS + 16; // 4 bits left from previous read session, total of 22 bits which is 3 bytes; skipped two bytes earlier
            int span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.CPAPSetting = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Same positions as the CFLEX reader, adding IPAP from bits 120 to 127 after EPAP at 112
        /// to 119.
        /// </summary>
        private static void parseBIFLEXAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint setting;
            // start at index 16 b
            int BS = inBS + 12;
            int span = 4;
            setting = rawSession.extractBits(index, BS, span);
            trendSummary.FlexSetting = setting;
            // start at 20th b
            BS = BS + span;
            span = 8;
            // parse out the EPAP pressure for BILEVEL
            setting = rawSession.extractBits(index, BS, span);
            trendSummary.EPAPSetting = getPressureSettingTenthCMRes(setting);

            BS = BS + span;
            setting = rawSession.extractBits(index, BS, span);
            trendSummary.IPAPSetting = getPressureSettingTenthCMRes(setting);
        }

        /// <summary>
        /// EPAP comes from bits 112 to 119 and IPAP from 120 to 127 when BS is 96, the same slots
        /// BiFLEX uses.
        /// </summary>
        private static void parseBILEVELAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the EPAP pressure for BILEVEL
            int BS = inBS + 16; // 4 bits left from previous read session, total of 22 bits which is 3 bytes; skipped two bytes earlier
            int span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.EPAPSetting = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.IPAPSetting = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Min and max APAP settings come from bits 96 to 107; the four 8-bit pressures start at
        /// 112.
        /// </summary>
        private static void parseAutoCPAPAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the APAP setting for CPAP
            int BS = inBS;

            // 1/2 cmH2O 4-24cmH2O coding
            int span = 6;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinAPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxAPAPSetting = getPressureSettingHalfCMRes(encvalue);
            // The span grows to 10 only to step past the max setting and the 4-bit flex slot, so
            // BS moves from 102 to 112.
            span = span + 4;
            BS = BS + span;
            span = 8;


            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinTitratedCPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedCPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.NinetyPctPressure = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.AveragePressure = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Used for AutoCFLEX and for mode code 8: min and max APAP at 96 to 107, flex at 108 to
        /// 111, then min titrated, max titrated, 90th percentile and average pressure at 112 to
        /// 143.
        /// </summary>
        private static void parseAutoCFLEXAdditionalSettingsCDB8And13(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;

            // parse out the APAP setting for CPAP
            int BS = inBS;

            // 1/2 cmH2O 4-24cmH2O coding
            int span = 6;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinAPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxAPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            span = 4;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.FlexSetting = encvalue;
            BS = BS + span;
            span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinTitratedCPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedCPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.NinetyPctPressure = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.AveragePressure = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Same positions as the auto CPAP reader: min EPAP and max IPAP at 96 to 107, then four
        /// 8-bit EPAP and IPAP pressures from 112.
        /// </summary>
        private static void parseAutoBILEVELAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;
            // note usage of a local copy

            // parse out the shared min EPAP and max IPAP 
            int BS = inBS;

            int span = 6;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinEPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxIPAPSetting = getPressureSettingHalfCMRes(encvalue);

            // As in the auto CPAP reader, the span of 10 steps over the max IPAP value and the
            // flex slot, landing BS on 112.
            span = span + 4;
            BS = BS + span;
            span = 8;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedEPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedIPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.ninetyPctEPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.ninetyPctIPAP = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Like the auto bilevel reader but keeps the 4-bit flex value at bits 108 to 111 instead
        /// of stepping over it.
        /// </summary>
        private static void parseAutoBIFLEXAdditionalSettingsCDB8(SleepTrendSummary2 trendSummary, int index, int inBS, RawSession rawSession)
        {
            uint encvalue;

            // parse out the shared min EPAP and max IPAP 
            int BS = inBS;

            int span = 6;

            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MinEPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxIPAPSetting = getPressureSettingHalfCMRes(encvalue);

            BS = BS + span;

            span = 4;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.FlexSetting = encvalue;
            BS = BS + span;
            span = 8;


            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedEPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.MaxTitratedIPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.ninetyPctEPAP = getPressureSettingTenthCMRes(encvalue);

            BS = BS + span;
            encvalue = rawSession.extractBits(index, BS, span);
            trendSummary.ninetyPctIPAP = getPressureSettingTenthCMRes(encvalue);
        }

        /// <summary>
        /// Reads one two-byte usage word at index and decodes it as a transition change, so a top
        /// nibble of 11 to 14 becomes a state change and any other nibble is still added with the
        /// cast 255 type.
        /// </summary>
        protected override void parseUsageRecord(RawSession rawSession, int index, TherapySession trendSession)
        {
            // See Mantis 61 
            uint val;
            // get2Byte returns false when fewer than two bytes remain, which happens when the data
            // ends after the first byte of a word.
            if (rawSession.get2Byte(index, out val))
            {
                // check the usage record for a valid session code - not all usage codes are valid
                parseTransitionChange(trendSession, val, null);	// no need for a unique settings event logic here for trend parsing of the session
            }
            else
            {
                throw new InvalidSmartcardFormatException("CDB : unexpected end of trend session");
            }
        }

        // NUnit helper stub for US198 - very localized to this source file (private/friend access level)
        public void nunitParseProfile(TherapySession ts, uint val, UniqueSettingsEventLogic sessionLogic)
        {
            // Public wrapper that passes one profile word to the base class's parseProfileRecord
            // along with the settings logic to use.
            parseProfileRecord(ts, val, sessionLogic);
        }

        /// <summary>
        /// For each profile session, takes the mode of the first trend session whose start time is
        /// exactly equal; profile sessions with no match keep the mode they had. Cost grows with
        /// the product of the two session counts.
        /// </summary>
        public override void MergeDeviceModes(TherapySessions profileSessions, TherapySessions trendSessions)
        {
            foreach (TherapySession profileSession in profileSessions)
            {
                foreach (TherapySession trendSession in trendSessions)
                {
                    if (profileSession.SessionStartTime == trendSession.SessionStartTime)
                    {
                        profileSession.TherapyMode = trendSession.TherapyMode;
                        // Stopping at the first match means that when several trend sessions share
                        // a start time, the earliest in the collection wins.
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
