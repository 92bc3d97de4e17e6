/*
 * Decodes version-2 ventilator card data into therapy sessions: trend summaries, per-record
 * profile events, and the finished card data block. CreateProfileSession walks a profile log in
 * 9-byte records and hands each one to ParseProfileRecord. ParseProfileRecord dispatches on the
 * 6-bit event code in word 0: codes 0–31 go to ParseFullProfile, 58 goes to ParseBlowerOn, and
 * every other code goes to ParseTransition. The records share the expectBlankData flag, so they
 * must be parsed in log order. Codes 57 and 59 set the flag, and while it is set, full profiles
 * only move the session clock forward by 120 seconds. Codes 60 and 58 clear the flag again.
 */
namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.VentilatorCDB
{
#region Using Directives

using System;
using Encore.Utilities;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.Base;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary;

#endregion

#region Implementation of Fields in VentilatorCDBV2

// VentilatorCDBv2
//  [+] ParseFullProfile()  -------------|
//  [+] ParseTransition()    ------------ | ----> ParseProfileRecord(...)
//  [+] ParseBlowerOn()     -------------|

#endregion

/// <summary>
/// Ventilator CDB factory, version 2.
/// </summary>
internal class VentilatorCDBFactoryV2 : VentilatorCDBFactory
{
    /// <summary>
    /// Set by stop transitions (57, 59) and cleared by a blower start (60) or a blower-on record
    /// (58). It is not reset when CreateProfileSession starts, so its value carries over between
    /// calls on the same instance.
    /// </summary>
    private bool expectBlankData;

    #region Constructor(s)

    #region Public

    /// <summary>
    /// Initializes a new instance of the ventilator CDB v2 factory.
    /// </summary>
    /// <param name="cdbVersion">
    /// Cdb Version of the current CDB
    /// </param>
    public VentilatorCDBFactoryV2(uint cdbVersion)
    {
        // Any version other than CardDataBlockVersion.VentilatorV2 is rejected before any field is
        // set, so a constructed instance always holds that version.
        if (cdbVersion != CardDataBlockVersion.VentilatorV2)
        {
            throw new InvalidSmartcardFormatException("Invalid CDB Version.  Expected version 14");
        }

        // Trendlog
        this.pdbLoBoundary = 204;
        // The profile-data bounds 204–23573 and the questionnaire bounds 23574–32767 that follow
        // are adjacent, with no gap or overlap between the two regions.
        this.pdbHiBoundary = 23573;

        // Fosq
        this.fcbLoBoundary = 23574;
        this.fcbHiBoundary = 32767;
        this.cdbVersion    = cdbVersion;

        // Every instance built here reports its data as coming from a smart card read.
        this.interactionType = InteractionTypes.SmartcardRead;

        // Each alarm key is a single bit, 0x1 to 0x40. These seven keys line up with the 7-bit
        // alarm fields that ParseFullProfile and ParseTransition pass to MapPatientAlarmFlags.
        this.patientAlarmDict.Add(0x1, TherapyEventType.NoBreathAlarm);
        this.patientAlarmDict.Add(0x2, TherapyEventType.ManualHighPressureAlarm);
        this.patientAlarmDict.Add(0x4, TherapyEventType.LowPressureAlarm);
        this.patientAlarmDict.Add(0x8, TherapyEventType.HighPressureAlarm);
        this.patientAlarmDict.Add(0x10, TherapyEventType.NoPatientAlarm);
        this.patientAlarmDict.Add(0x20, TherapyEventType.HighLeakAlarm);
        this.patientAlarmDict.Add(0x40, TherapyEventType.ShallowBreath);

        // Only the three low bits have event types, although both callers of MapPatientEventFlags
        // extract a 6-bit field.
        this.patientEventDict.Add(0x1, TherapyEventType.PositiveEvent);
        this.patientEventDict.Add(0x2, TherapyEventType.NegativeEvent);
        this.patientEventDict.Add(0x4, TherapyEventType.UserComment);
    }

    #endregion

    #endregion

    /// <summary>
    /// Each of these three overrides returns a fixed event code, independent of the card contents.
    /// </summary>
    public override RawSessions.EventCodes TrendEventCode
    {
        get
        {
            return RawSessions.EventCodes.Trend;
        }
    }

    public override RawSessions.EventCodes ProfileEventCode
    {
        get
        {
            return RawSessions.EventCodes.Profile;
        }
    }

    public override RawSessions.EventCodes FosqEventCode
    {
        get
        {
            return RawSessions.EventCodes.Fosq;
        }
    }

    /// <summary>
    /// Wraps the already-parsed profile, trend and questionnaire collections, plus the invalid raw
    /// sessions, in a VentilatorCDBv2. The version is passed through unchanged.
    /// </summary>
    public override CardDataBlock Create(
        uint              cdbVersion,
        TherapySessions   profileSessions,
        TherapySessions   longTermTrendSessions,
        QuestionnairesData fosqQuestionnaires,
        RawSessions       invalidProfileSessions,
        RawSessions       invalidTrendSessions)
    {
        return new VentilatorCDBv2(cdbVersion,
                                   profileSessions,
                                   longTermTrendSessions,
                                   fosqQuestionnaires,
                                   invalidProfileSessions,
                                   invalidTrendSessions);
    }

    /// <summary>
    /// Extract trend data summary.
    /// </summary>
    /// <param name="rawSession">Ventilator session data from cdb.</param>
    /// <param name="index">Index pointing at trend summary data offset within the cdb.</param>
    /// <param name="trendSession">Trend data container.</param>
    protected override void ParseTrendSummary(RawSession rawSession, int index, TherapySession trendSession)
    {
        // Fields are packed back to back, and every bit position is counted from index. The layout
        // puts AvgBreathRate at bit 3 and CSR at bits 140–145, so 146 bits are read in total.
        var offset = 0;
        var bitlen = 3;

        var v2summary = new VentilatorTrendSummary2(trendSession.TherapyMode);

        // Skips the first 3 bits without reading them.
        offset += bitlen;

        bitlen = 6;
        v2summary.AvgBreathRate = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 7;
        v2summary.AvgTrigBreath = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 10;
        v2summary.ApneaCount = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 6;
        // Pressures are stored minus 4. For example, a raw 6-bit value of 10 gives an average IPAP
        // of 14, and the full raw range 0–63 maps to 4–67.
        v2summary.AvgIPAP = rawSession.extractBits(index, offset, bitlen) + 4;

        offset += bitlen;

        bitlen = 5;
        v2summary.AvgEPAP = rawSession.extractBits(index, offset, bitlen) + 4;

        offset += bitlen;

        bitlen = 5;
        // Flows are stored in steps of 5. A raw 5-bit value of 31 gives 155.
        v2summary.AvgPeakInsFlow = rawSession.extractBits(index, offset, bitlen) * 5;

        offset += bitlen;

        bitlen = 5;
        v2summary.AvgLeak = rawSession.extractBits(index, offset, bitlen) * 5;

        offset += bitlen;

        bitlen = 5;
        var modeBits = rawSession.extractBits(index, offset, bitlen);

        // The 5-bit mode code overrides the mode the summary was constructed with, and it is also
        // copied back to the session below.
        var deviceMode = GetDeviceMode(modeBits);

        v2summary.TherapyMode = deviceMode;

        // Also adjust the mode for the session
        trendSession.TherapyMode = deviceMode;

        offset += bitlen;

        bitlen = 7;
        v2summary.AvgTiTotal = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 5;
        v2summary.AvgPeakIPAP = rawSession.extractBits(index, offset, bitlen) + 4;

        offset += bitlen;

        // These 8 bits, at positions 64–71, are stepped over without being read, so
        // AvgExhaledTidal starts at bit 72.
        bitlen = 8; // Skip this value
        offset += bitlen;

        bitlen = 8;
        v2summary.AvgExhaledTidal = rawSession.extractBits(index, offset, bitlen) * 10;

        offset += bitlen;

        bitlen = 5;
        v2summary.MinIPAPSetting = rawSession.extractBits(index, offset, bitlen) + 4;

        offset += bitlen;

        bitlen = 5;
        v2summary.MaxIPAPSetting = rawSession.extractBits(index, offset, bitlen) + 4;

        offset += bitlen;

        bitlen = 7;
        v2summary.PctNightInPeriodicBreathing = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 7;
        v2summary.PctNightInCSR = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 5;
        v2summary.MaxLeak = rawSession.extractBits(index, offset, bitlen) * 5;

        offset += bitlen;

        bitlen = 5;
        v2summary.NinetyPctLeak = rawSession.extractBits(index, offset, bitlen) * 5;

        offset += bitlen;

        bitlen = 10;
        var mLL = rawSession.extractBits(index, offset, bitlen);
        // The 10-bit count is taken as minutes, so the largest value, 1023, becomes a TimeSpan of
        // just over 17 hours.
        v2summary.MinutesLargeLeak = TimeSpan.FromMinutes(mLL);

        offset += bitlen;

        bitlen = 8;
        v2summary.ApneaIndex = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 8;
        v2summary.HypopneaIndex = rawSession.extractBits(index, offset, bitlen);

        offset += bitlen;

        bitlen = 6;
        v2summary.CSR = rawSession.extractBits(index, offset, bitlen);

        // The summary is attached only after every field is filled in.
        trendSession.AddStatistics(v2summary);
    }

    /// <summary>
    /// Parse a single profile record
    /// </summary>
    /// <param name="profileSession">Current State Of Session</param>
    /// <param name="prof">raw profile entry encountered</param>
    /// <param name="settingsLogic">Keep track of existance of settings event objects.</param>
    private void ParseProfileRecord(TherapySession profileSession, RawSession prof, UniqueSettingsEventLogic settingsLogic)
    {
        // The order of the tests matters: codes 0–31 and 58 are matched first, and everything
        // left, valid transition codes or not, falls through to ParseTransition.
        if (IsFullProfile(prof))
        {
            this.ParseFullProfile(profileSession, prof);
        }
        else if (IsBlowerOn(prof))
        {
            this.ParseBlowerOn(profileSession, prof, settingsLogic);
        }
        else
        {
            this.ParseTransition(profileSession, prof, settingsLogic);
        }
    }

    protected override TherapySession CreateProfileSession(RawSession rawSession)
    {
        TherapySession profileSession = null;

        // An empty log is rejected before its time stamp is read.
        if (rawSession.IsEmpty)
        {
            throw new InvalidSmartcardFormatException("CDB: Profile Log Empty");
        }

        DateTime profileLogDate;
        try
        {
            // An out-of-range time stamp surfaces as ArgumentOutOfRangeException and is rethrown
            // as a card-format error that keeps the inner exception.
            profileLogDate  = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);
            profileSession  = new TherapySession(profileLogDate);
            profileSession.DataSource = this.ParsingDeviceDataSource;
        }
        catch (ArgumentOutOfRangeException exception)
        {
            throw new InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", exception);
        }

        // Parse CDB to build therapy session
        ulong invalidPattern = ulong.MaxValue;
        // Byte offset of the next 9-byte record within the raw log.
        var thisoffset     = 0;
        ulong invalidCheck = 0;

        RawSession prof = null;
        // One settings tracker is shared by every record of this log. Blower-on and blower-start
        // records pass it along so the session's settings are tracked across the whole log.
        UniqueSettingsEventLogic settingsLogic = new UniqueSettingsEventLogic();

        // The loop stops when get9Byte can no longer supply a record, or when the 7 bytes at the
        // next record position equal invalidPattern.
        while (rawSession.get9Byte(thisoffset, out prof))
        {
            this.ParseProfileRecord(profileSession, prof, settingsLogic);
            thisoffset += 9;

            // The check reads ahead from the next record's start without moving thisoffset. If it
            // matches, that record and all later ones are skipped.
            if (rawSession.get7Byte(thisoffset, out invalidCheck))
            {
                if (invalidCheck == invalidPattern)
                {
                    break; // all remaining data is invalid. eg all 1's
                }
            }
        }

        // The session lasts until its last event. For example, a log of five full profiles with no
        // gaps ends 600 seconds after the log start.
        profileSession.Duration = profileSession.LastEventRelativeTime;

        return profileSession;
    }

    /// <summary>
    /// Parses the Full Profiles (Event #'s 0-31)
    /// </summary>
    /// <param name="session">the current profile record</param>
    /// <param name="rs">current full profile from smartcard</param>
    private void ParseFullProfile(TherapySession session, RawSession rs)
    {
        // ---------------------
        // Full Profile Decoding
        // ---------------------

        // Full profiles are placed 2 minutes past the last event
        var relativeTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, 120);

        // After the therapy was stopped, full profiles only advance the time
        if (expectBlankData == true)
        {
            // While stopped, the record's data is ignored and no events are added. Only the
            // 120-second step is applied, so the times of later records stay aligned.
            session.LastEventRelativeTime = relativeTime;
            return;
        }

        // Start setting the bits in order
        int offset;
        int bitlen;
        offset = 0;
        bitlen = 6;

        // IPAP (Word 0)
        float valueIpap = rs.extractBits(0, offset, bitlen) + 4f;
        // Word 0 holds IPAP in bits 0–5 and EPAP in bits 6–10, both stored minus 4. Every event
        // from this record shares relativeTime unless it is placed explicitly.
        PressureChangeEvent ipapEvent = new PressureChangeEvent(PressureChangeEventType.IpapChange, relativeTime, valueIpap);
        session.AddEvent(ipapEvent);

        // EPAP (Word 0)
        offset += bitlen;
        bitlen = 5;
        float valueEpap = rs.extractBits(0, offset, bitlen) + 4f;
        PressureChangeEvent epapEvent = new PressureChangeEvent(PressureChangeEventType.EpapChange, relativeTime, valueEpap);
        session.AddEvent(epapEvent);

        // peak flow rate (Word 1)
        offset = 3;
        // Bits 3–7 of word 1, multiplied by 5. A raw value of 20 gives a peak flow of 100.
        bitlen = 5;
        short valuePfr = (short)rs.extractBits(1, offset, bitlen);
        valuePfr *= 5;
        FlowEvent pfrEvent = new FlowEvent(FlowEventType.PeakFlowRate, relativeTime, valuePfr);
        session.AddEvent(pfrEvent);

        // peak minute ventilation (PMV) (Word 2)
        offset = 0;
        bitlen = 8;
        short valuePMV = (short)rs.extractBits(2, offset, bitlen);
        valuePMV *= 10;
        FlowEvent pvEvent = new FlowEvent(FlowEventType.PeakMinuteVentilation, relativeTime, valuePMV);
        session.AddEvent(pvEvent);

        // average leak (Word 3)
        offset = 0;
        bitlen = 5;
        short valueAvgLeak = (short)rs.extractBits(3, offset, bitlen);
        valueAvgLeak *= 5;
        FlowEvent avgLeakEvent = new FlowEvent(FlowEventType.AverageLeak, relativeTime, valueAvgLeak);
        session.AddEvent(avgLeakEvent);

        // respiratory rate (Word 3)
        offset = 5;
        bitlen = 7;
        short valueResp = (short)rs.extractBits(3, offset, bitlen);
        FlowEvent respEvent = new FlowEvent(FlowEventType.RespiratoryRate, relativeTime, valueResp);
        session.AddEvent(respEvent);

        // inhale volume (Word 4)
        offset = 4;
        bitlen = 6;
        short valuePV = (short)rs.extractBits(4, offset, bitlen);
        FlowEvent pvFlowEvent = new FlowEvent(FlowEventType.PeakVolume, relativeTime, valuePV);
        session.AddEvent(pvFlowEvent);

        // Minutes (Word 5)
        offset = 2;
        bitlen = 7;
        float valueMinutes = rs.extractBits(5, offset, bitlen);

        // A 7-bit value of 101 or more marks a flagged minute rather than a counter. For example,
        // 105 becomes a PositiveEvent carrying 5.
        if (valueMinutes >= 101.0f)
        {
            valueMinutes -= 100f;
            // Only place the event before the last one if some other event occurred already.
            if (session.LastEventRelativeTime > TimeSpan.FromSeconds(0))
            {
                // This event is placed 120 seconds before the latest event time and added without
                // moving the session clock. At time zero it is placed at the current time instead.
                TherapyEvent minBitEvent = new TherapyEvent(TherapyEventType.PositiveEvent, session.LastEventRelativeTime - TimeSpan.FromSeconds(120), valueMinutes);
                session.AddWithoutAdjustingRelativeTime(minBitEvent);
            }
            else
            {
                TherapyEvent minBitEvent = new TherapyEvent(TherapyEventType.PositiveEvent, session.LastEventRelativeTime, valueMinutes);
                session.AddEvent(minBitEvent);
            }
        }
        else
        {
            // Values from 0 to 100 are recorded as a ResetCounter flow event at this record's
            // time.
            FlowEvent resetEvent = new FlowEvent(FlowEventType.ResetCounter, relativeTime, valueMinutes);
            session.AddEvent(resetEvent);
        }

        // ---------------------------------
        // Decode events based on event bits
        // ---------------------------------

        // Decode the Alarms and Events into TherapyEvent
        var valueAlarms = rs.extractBits(6, 1, 7);

        // Bits 1–7 of word 6 are the alarm flags, passed with a 120-second span for this record.
        MapPatientAlarmFlags(valueAlarms, session, TimeSpan.FromSeconds(120));

        // ipap variable (Word 7)
        offset = 0;
        bitlen = 6;
        float valueIpapV = rs.extractBits(7, offset, bitlen) + 4f;
        FlowEvent ipapVFlowEvent = new FlowEvent(FlowEventType.LowPressure, relativeTime, valueIpapV);
        session.AddEvent(ipapVFlowEvent);

        // Word 7, two flag bits
        offset += bitlen;
        bitlen = 2;
        short valueRampend = (short)rs.extractBits(7, offset, bitlen);

        // In the 2-bit flag field, bit 1 places a humidifier event 120 seconds before this
        // record's time and bit 0 places one 60 seconds before. Both can fire, and neither moves
        // the session clock.
        if (((valueRampend >> 1) & 1) > 0)
        {
            TherapyEvent icon = new TherapyEvent(TherapyEventType.AutoHumidifierOn, relativeTime - TimeSpan.FromSeconds(120));
            session.AddWithoutAdjustingRelativeTime(icon);
        }

        if ((valueRampend & 1) > 0)
        {
            TherapyEvent icon = new TherapyEvent(TherapyEventType.AutoHumidifierOn, relativeTime - TimeSpan.FromSeconds(60));
            session.AddWithoutAdjustingRelativeTime(icon);
        }

        // Word 8, two flag bits
        offset = 0;
        bitlen = 2;
        // Word 8 uses the same two-bit placement as word 7, but records AutoHumidifierOff.
        short valueRamping = (short)rs.extractBits(8, offset, bitlen);

        if (((valueRamping >> 1) & 1) > 0)
        {
            TherapyEvent icon = new TherapyEvent(TherapyEventType.AutoHumidifierOff, relativeTime - TimeSpan.FromSeconds(120));
            session.AddWithoutAdjustingRelativeTime(icon);
        }

        if ((valueRamping & 1) > 0)
        {
            TherapyEvent icon = new TherapyEvent(TherapyEventType.AutoHumidifierOff, relativeTime - TimeSpan.FromSeconds(60));
            session.AddWithoutAdjustingRelativeTime(icon);
        }

        // Read Patient Events and Write Device Alarms
        var valuePatientEvents = rs.extractBits(8, 2, 6);
        // Patient-event flags are bits 2–7 of word 8. Only bits 0x1, 0x2 and 0x4 have entries in
        // patientEventDict.
        MapPatientEventFlags(valuePatientEvents, session, TimeSpan.FromSeconds(120));
    }

    /// <summary>
    /// Parses the Transition Case (Event #'s 57, 59, 60)
    /// </summary>
    /// <param name="session">the current profile record</param>
    /// <param name="rs">current transition profile from smartcard</param>
    /// <param name="settingsLogic">Keep track of existance of settings event objects.</param>
    private void ParseTransition(TherapySession session, RawSession rs, UniqueSettingsEventLogic settingsLogic)
    {
        var index = 7;
        var offset = 0;
        var bitlen = 16;
        // The time step for this record is the full 16-bit word 7, rather than the fixed 120 used
        // for full profiles.
        var valueRt = rs.extractBits(index, offset, bitlen);
        var relativeTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, valueRt);

        var sceName = StateChangeEventType.StartingMachine;

        // Start setting the bits in order
        offset = 0;
        bitlen = 6;

        uint valueEventCode = rs.extractBits(0, offset, bitlen);

        // Only 57, 59 and 60 are decoded here. Any other code returns before any event is added
        // and leaves expectBlankData unchanged.
        switch (valueEventCode)
        {
            case 57:
                sceName = StateChangeEventType.StopPressingStartStop;
                expectBlankData = true;
                break;
            case 59:
                sceName = StateChangeEventType.StopPressingStartStopTwice;
                expectBlankData = true;
                break;
            case 60:
                sceName = StateChangeEventType.StartingBlower;
                expectBlankData = false;
                break;
            default:
                return;
        }

        var sce1Event = new StateChangeEvent(sceName, relativeTime);
        session.AddEvent(sce1Event);

        // we keep track of whether we already saw a setting to avoid adding a copy of the settings change event.
        if (sceName == StateChangeEventType.StartingBlower)
        {
            // Only a blower start (60) hands the tracked settings to the session, at the
            // transition's time.
            settingsLogic.AddSettingsToSession(session, relativeTime);
        }

        // decoding case with everything is pretty much full profile without alarms
        offset = 6;
        bitlen = 7;
        var valueAlarms = rs.extractBits(0, offset, bitlen);

        // Here the alarm flags sit at bits 6–12 of word 0, directly after the event code, rather
        // than in word 6.
        MapPatientAlarmFlags(valueAlarms, session, TimeSpan.FromSeconds(valueRt));

        offset = 5;
        bitlen = 5;
        var iPAPV = rs.extractBits(1, offset, bitlen);

        // A nonzero 5-bit value from word 1 becomes a PositiveEvent placed valueRt seconds before
        // the session's latest event time. A value of zero adds nothing.
        if (iPAPV > 0)
        {
            TherapyEvent iPAPVEvent = new TherapyEvent(TherapyEventType.PositiveEvent, session.LastEventRelativeTime - TimeSpan.FromSeconds(valueRt), iPAPV);
            session.AddWithoutAdjustingRelativeTime(iPAPVEvent);
        }

        // Read Patient Events and Write Device Alarms
        offset = 2;
        bitlen = 6;
        var patEvents = rs.extractBits(2, offset, bitlen);
        MapPatientEventFlags(patEvents, session, TimeSpan.FromSeconds(valueRt));

        // This repeats the flag choice made in the switch above, so a stop leaves later full
        // profiles advancing time only.
        if (sceName == StateChangeEventType.StopPressingStartStop || sceName == StateChangeEventType.StopPressingStartStopTwice)
        {
            expectBlankData = true;
        }
        else
        {
            expectBlankData = false;
        }
    }

    /// <summary>
    /// Parses the Blower On (Event # 58)
    /// </summary>
    /// <param name="session">the current profile record</param>
    /// <param name="rs">current blower on profile from smartcard</param>
    /// <param name="settingsLogic">Keep track of existance of settings event objects.</param>
    private void ParseBlowerOn(TherapySession session, RawSession rs, UniqueSettingsEventLogic settingsLogic)
    {
        // Cleared first, so full profiles after a blower-on record are decoded normally even if a
        // stop came before it.
        expectBlankData = false;

        var index = 7;
        var offset = 0;
        var bitlen = 16;
        var valueRt = rs.extractBits(index, offset, bitlen);
        var relativeTime = DeviceEvent.CalcRelativeTime(session.LastEventRelativeTime, valueRt);
        var sceEnd = StateChangeEventType.CompleteStartSequence;

        // Both state changes get the same time, which is stepped from the last event by the 16-bit
        // value in word 7.
        var sceEndEvent = new StateChangeEvent(sceEnd, relativeTime);
        session.AddEvent(sceEndEvent);

        var sceChange = new StateChangeEvent(StateChangeEventType.StartingBlower, relativeTime);
        session.AddEvent(sceChange);

        //// Start setting the bits in order
        var bitlen2 = 5;

        // Bits 1–5 of word 1 set the session's therapy mode from this record onward.
        var newTherapyMode = GetTherapyMode(rs.extractBits(1, 1, bitlen2));
        session.TherapyMode = newTherapyMode;

        offset = 6;
        var tmTrigger = (float)rs.extractBits(1, offset, bitlen2);
        // Trigger pressure, maximum pressure, ramp start and DhEpap are stored minus 4. For
        // example, a raw trigger of 6 records a setting of 10.
        ParseSettingsChange(tmTrigger + 4, SettingsChangeEventType.TriggerPressure, session, settingsLogic);

        offset = 3;
        var maxPressure = (float)rs.extractBits(2, offset, bitlen2);
        ParseSettingsChange(maxPressure + 4, SettingsChangeEventType.MaxPressure, session, settingsLogic);

        offset = 0;
        bitlen2 = 3;
        var minEpap = (float)rs.extractBits(3, offset, bitlen2);
        // MinEpap (3 bits) and MinPressure (6 bits) are passed on with no offset added.
        ParseSettingsChange(minEpap, SettingsChangeEventType.MinEpap, session, settingsLogic);

        offset = 3;
        bitlen2 = 6;
        var minPressure = (float)rs.extractBits(3, offset, bitlen2);
        ParseSettingsChange(minPressure, SettingsChangeEventType.MinPressure, session, settingsLogic);

        offset = 1;
        bitlen2 = 5;
        var rampStartPress = (float)rs.extractBits(4, offset, bitlen2);
        ParseSettingsChange(rampStartPress + 4, SettingsChangeEventType.Ramp, session, settingsLogic);

        offset = 6;
        var dhEPAP = (float)rs.extractBits(4, offset, bitlen2);
        ParseSettingsChange(dhEPAP + 4, SettingsChangeEventType.DhEpap, session, settingsLogic);
    }

    private static bool IsFullProfile(RawSession rs)
    {
        var bitvalue = rs.extractBits(0, 0, 6);

        // Event codes 0–31 mark full profiles. The lower bound adds no restriction, because the
        // value is unsigned.
        if (bitvalue >= 0x0 && bitvalue <= 0x1F)
        {
            return true;
        }

        return false;
    }

    private static bool IsBlowerOn(RawSession rs)
    {
        var event_bits = rs.extractBits(0, 0, 6);

        // 0x3A is event code 58, the blower-on record.
        if (event_bits == 0x3A)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// CreateProfileSession tags each new profile session with this source.
    /// </summary>
    protected override DeviceDataSource ParsingDeviceDataSource
    {
        get
        {
            return DeviceDataSource.DataFromShortTerm;
        }
    }
}
}
