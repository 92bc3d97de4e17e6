/*
 * Decodes a smart-card data block from a raw byte buffer into a typed card-data-block object, and
 * converts such objects into patient therapy device data. Create picks a decoding path from the
 * version passed to the constructor. Simple-compliance versions parse one circular region bounded
 * by the constructor's block start and end. The other versions first require head and tail to
 * equal those bounds, then read a detail block whose sub-blocks locate short-term profile records,
 * histograms and long-term trend records. ParseSessions sorts parsed records into per-event-code
 * lists using a circular-queue enumerator and the 0xfe synchronisation helpers at the end of the
 * class, while Convert turns each parsed block type into therapy sessions.
 */
using System;
using System.Collections.Generic;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.Common;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.SimpleCompliance;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance.SmartAutoCDB;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance.SleepCDB;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.VentilatorCDB;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB;
using CalveLin.TherapyParsing.Common.Decoders;
using CalveLin.TherapyDataContainers.PTD.Events;
using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SmartAutoCDB;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SleepCDB;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB;
using CalveLin.TherapyDataContainers.PTD.Statistics;
using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;
using Encore.Logger;
using CalveLin.TherapyDataContainers.Exception;
using System.Collections;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    public partial class CardDataBlockFactory : IDeviceDataFormatFactoryFromSmartCard        
    {
        /// <summary>
        /// Framing bytes for raw session records. A single 0xfe marks a session boundary, while two
        /// 0xfe bytes in a row stand for one 0xfe data byte; the sync helpers and the checksum both
        /// follow this rule.
        /// </summary>
        enum PacketMarkers : byte
        {
            StartChar = 0xfe,
            StopChar = 0x7f,            
        }

        /// <summary>
        /// A trend session and a profile session whose start times differ by at most this many
        /// seconds, in either direction, count as the same session during conversion.
        /// </summary>
        private const int SESSION_START_MATCH_WINDOW_IN_SECONDS = 5;

        /// <summary>
        /// Card-data-block version given to the constructor; every branch in Create and in
        /// CreateSleepXPAPCDB is chosen from it.
        /// </summary>
        private uint cdbVersion;
        /// <summary>
        /// Lower and upper bounds of the card-data region inside the byte buffer. Simple-compliance
        /// parsing uses them as the circular-queue limits, and the other versions use the start as
        /// the offset of the detail block.
        /// </summary>
        private uint cdblockStart;
        private uint cdblockEnd;
        private ByteManipulator parsingUtility;

        /// <summary>
        /// With this constructor both bounds are 0, so any version that checks head and tail
        /// against the bounds accepts only a head and tail of 0.
        /// </summary>
        public CardDataBlockFactory(uint CDBVersion)
            : this(CDBVersion, 0, 0)
        { }        

        public CardDataBlockFactory(uint CDBVersion, uint CDBlockStart, uint CDBlockEnd)
        {		
            cdbVersion = CDBVersion;
            cdblockStart = CDBlockStart;
            cdblockEnd = CDBlockEnd;
            parsingUtility = new ByteManipulator();
        }
        /// <summary>
        /// Returns null for the Error and Invalid2 versions and for any version not listed, so
        /// callers must be ready for a null result.
        /// </summary>
        public IDeviceDataFormat Create(byte[] data, uint dataHead, uint dataTail)
        {
            CardDataBlock cardDataBlock = null;

            // Only the simple-compliance versions use dataHead and dataTail as the parse window.
            // Every other decoding version requires them to equal the constructor bounds and then
            // reads its positions from the detail block.
            switch (cdbVersion)
            {
                case CardDataBlockVersion.SimpleCompliance:
                case CardDataBlockVersion.SimpleComplianceVpap:
                case CardDataBlockVersion.SimpleComplianceBiLevel:
                case CardDataBlockVersion.SimpleComplianceAutoSV:
                    // Turns the tail, which points one past the last written byte, into the
                    // inclusive last index passed to CreateBasicCDB. When head equals tail the
                    // tail is passed unchanged.
                    uint dBlockEnd = dataTail;
                    if (dataTail != dataHead)
                    {
                        // In the unwrapped case, head 100 and tail 140 give a last index of 139.
                        if (dataTail > dataHead)
                        {
                            dBlockEnd--;
                        }
                        else if (dataTail == cdblockStart)//wrap case
                        {
                            // The tail has wrapped back to the block start, so the last written
                            // byte sits at the upper bound. For example, head 100, tail 16 and
                            // block start 16 give cdblockEnd. With tail 40 instead, the else
                            // branch gives 39.
                            dBlockEnd = cdblockEnd;
                        }
                        else
                        {
                            dBlockEnd--;
                        }
                    }
                    // The head is passed as the first index and the adjusted tail as the last,
                    // with the circular limits taken from cdblockStart and cdblockEnd.
                    cardDataBlock = CreateBasicCDB(data, (int)dataHead, (int)dBlockEnd);
                    break;
                case CardDataBlockVersion.SmartAutoCPAP:
                    // The head and tail from the control block must match the configured block
                    // bounds, because this decoder finds its regions through the detail block at
                    // cdblockStart.
                    if (dataHead != cdblockStart || dataTail != cdblockEnd) throw new InvalidSmartcardFormatException("CDB block start & end does not match CDCB start & end");
                    SleepDeviceDataFactory sleepDeviceDataFactory = new SmartAutoCPAPCDBFactory(cdbVersion);
                    SleepDeviceHistogramFactory sleepDeviceHistogramFactory = new SmartAutoCPAPHistogramFactory();
                    // The AutoCPAP path pairs a profile/trend data factory with a separate
                    // histogram factory; both are passed down so the short-term sessions can gain
                    // histograms.
                    cardDataBlock = CreateAutoCPAPCDB(data, sleepDeviceDataFactory, sleepDeviceHistogramFactory);
                    break;
                case CardDataBlockVersion.Ventilator:
                case CardDataBlockVersion.Ventilator2:
                    if (dataHead != cdblockStart || dataTail != cdblockEnd) throw new InvalidSmartcardFormatException("CDB block start & end does not match CDCB start & end");
                    // Ventilator and Ventilator2 share the V1 factory. VentilatorV2 and
                    // VentilatorV3 below differ only in which factory class builds the records and
                    // the final block.
                    VentilatorCDBFactory ventFactory = new VentilatorCDBFactoryV1(cdbVersion);
                    cardDataBlock = CreateVentilatorCDB(data, ventFactory);
                    break;
                case CardDataBlockVersion.SleepXPaP:
                case CardDataBlockVersion.SleepXPaP2:
                case CardDataBlockVersion.SleepXPaP3:
                    if (dataHead != cdblockStart || dataTail != cdblockEnd) throw new InvalidSmartcardFormatException("CDB block start & end does not match CDCB start & end");
                    sleepDeviceDataFactory = new SleepXPaPCDBFactory(cdbVersion);
                    sleepDeviceHistogramFactory = new SleepXPaPHistogramFactory();
                    cardDataBlock = CreateSleepXPAPCDB(data, sleepDeviceDataFactory, sleepDeviceHistogramFactory);
                    break;
                case CardDataBlockVersion.VentilatorV2:
                    if (dataHead != cdblockStart || dataTail != cdblockEnd) throw new InvalidSmartcardFormatException("CDB block start & end does not match CDCB start & end");
                    ventFactory = new VentilatorCDBFactoryV2(cdbVersion);
                    cardDataBlock = CreateVentilatorCDB(data, ventFactory);
                    break;
                case CardDataBlockVersion.VentilatorV3:
                    if (dataHead != cdblockStart || dataTail != cdblockEnd) throw new InvalidSmartcardFormatException("CDB block start & end does not match CDCB start & end");
                    ventFactory = new VentilatorCDBFactoryV3(cdbVersion);
                    cardDataBlock = CreateVentilatorCDB(data, ventFactory);
                    break;
                // An Empty version yields a block with no payload. Convert rejects it with its own
                // message.
                case CardDataBlockVersion.Empty:
                    cardDataBlock = new CardDataBlock(cdbVersion, null);
                    break;
                case CardDataBlockVersion.Error:
                    break;
                case CardDataBlockVersion.Invalid2:
                    break;
            }
            return cardDataBlock;
        }       

        /// <summary>
        /// The order of the type tests matters only in the final branch: a CardDataBlock of Empty
        /// version throws its own message, and anything else, including null, throws the
        /// unsupported-type exception.
        /// </summary>
        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            if (ddf is SimpleComplianceEventCDB)
            {
                ConvertBasicCDB(ptd, (SimpleComplianceEventCDB)ddf);
            }
            else if (ddf is SmartAutoCPAPCDB)
            {
                // Both SmartAutoCPAPCDB and SleepXPaPCDB go to the SleepDeviceCDB overload, so
                // they share one conversion path.
                ConvertAdvancedComplianceCDB(ptd, (SmartAutoCPAPCDB)ddf);
            }
            else if (ddf is SleepXPaPCDB)
            {
                ConvertAdvancedComplianceCDB(ptd, (SleepXPaPCDB)ddf);
            }
            else if (ddf is VentilatorCDB)
            {
                ConvertAdvancedComplianceCDB(ptd, (VentilatorCDB)ddf);
            }
            else if (ddf is CardDataBlock && ((CardDataBlock)ddf).Version == CardDataBlockVersion.Empty)
            {
                throw new TherapyDeviceDataException("Cannot convert empty SmartCard to Patient Therapy Data.");
            }
            else
            {
                throw new TherapyDeviceDataException("Cannot convert SmartCard to Patient Therapy Data.  Unsupported type encountered.");
            }
        }

        /// <summary>
        /// Replaces ptd's sessions with a new collection of the block's interaction type. For
        /// AutoSV data it merges sessions in place inside the parsed block, then converts each
        /// remaining session and builds the classic trend summaries over the result.
        /// </summary>
        private static void ConvertBasicCDB(PatientTherapyDeviceData ptd, SimpleComplianceEventCDB sceCDB)
        {
            ptd.InteractionType = sceCDB.Sessions.InteractionType;
            ptd.Sessions = new TherapySessions(sceCDB.Sessions.InteractionType);

            // Only AutoSV blocks merge sessions: a session that started AutoOn is folded into the
            // one before it, unless that earlier session ended with PowerOff.
            if (sceCDB.Version == CardDataBlockVersion.SimpleComplianceAutoSV)
            {
                int sessionCount = sceCDB.Sessions.Count;
                // Walking backwards keeps the indices still to be visited valid after RemoveAt,
                // and lets chains collapse. With A, B and C where B and C both started AutoOn, C
                // is merged into B first and then B, now holding C, is merged into A.
                for (int index = sessionCount - 1; index >= 0; index--)
                {
                    if (sceCDB.Sessions[index].StartCondition == SessionStartConditions.AutoOn
                        && index > 0
                        && sceCDB.Sessions[index - 1].StopCondition != SessionStopConditions.PowerOff)
                    {
                        // The merge mutates the earlier session and its events, and the later
                        // session is then dropped from the parsed block's list.
                        MergeTherapySessions(sceCDB.Sessions[index - 1], sceCDB.Sessions[index]);
                        sceCDB.Sessions.RemoveAt(index);
                    }
                }
            }

            // Simple-compliance sessions are converted with 0 and 0 for both extra arguments. The
            // advanced paths pass 30/60 and 30, and the ventilator path passes 120 and 120.
            foreach (TherapySession session in sceCDB.Sessions)
            {
                TherapySession durationSession = TherapyDeviceDataFactory.EpisodicToDurationBasedSession(session, 0, 0);
                ptd.Sessions.Add(durationSession);
            }
            TherapyDeviceDataFactory.GenerateClassicTrendSummaries(ptd.Sessions);
        }

        /// <summary>
        /// Extends the first session so it covers the second one. The second session's events are
        /// shifted by the gap between the two start times and appended to the first session's log.
        /// </summary>
        private static void MergeTherapySessions(TherapySession first, TherapySession second)
        {
            // The second session's zero-duration BlowerOn and its zero-time PatientConnect are
            // removed first, so its own start does not appear as a new blower start or connection
            // inside the merged log.
            RemoveBlowerOn(second);
            RemovePatientReConnect(second);

            // Worked example: the first session starts at 22:00 and lasts 1 h, and the second
            // starts at 23:30 and lasts 30 min. The gap is 1 h 30 min, the disconnect is placed at
            // 1 h, and the merged duration becomes 2 h.
            TimeSpan firstToSecond = second.SessionStartTime - first.SessionStartTime;
            // The disconnect is built from first.Duration before that field is overwritten below.
            // Moving this line after the assignment would put the disconnect at the merged end
            // instead.
            StateChangeEvent disconnectEvent = new StateChangeEvent(StateChangeEventType.PatientDisconnect, first.Duration);
            StateChangeEvent connectEvent = new StateChangeEvent(StateChangeEventType.PatientConnect, firstToSecond);
            StateChangeEvent blowerOffEvent = new StateChangeEvent(StateChangeEventType.BlowerOff, firstToSecond);

            first.Duration = firstToSecond + second.Duration;
            first.EventLog.Add(disconnectEvent);

            bool addBlowerOff = false;
            // If the second session has time in it, a reconnect at the gap offset is logged before
            // its events. A zero-length second session instead gets a BlowerOff at the gap offset,
            // appended after its moved events.
            if (second.Duration.TotalSeconds > 0)
            {
                first.EventLog.Add(connectEvent);
            }
            else
            {
                addBlowerOff = true;
            }

            MoveEvents(first, second, firstToSecond);

            if (addBlowerOff)
            {
                first.EventLog.Add(blowerOffEvent);
            }
        }

        /// <summary>
        /// Inserts a PatientConnect at time zero directly after the first BlowerOn whose relative
        /// time is zero; nothing changes if there is no such event.
        /// </summary>
        private static void InsertConnectAfterBlower(TherapySession ts)
        {
            StateChangeEvent connectEvent = new StateChangeEvent(StateChangeEventType.PatientConnect, TimeSpan.FromSeconds(0));
            int index = 0;
            foreach (DeviceEvent deviceEvent in ts.EventLog)
            {
                StateChangeEvent stateEvent = deviceEvent as StateChangeEvent;
                if (stateEvent != null)
                {
                    if (stateEvent.Type == StateChangeEventType.BlowerOn && stateEvent.EventRelativeTime == TimeSpan.FromSeconds(0))
                    {
                        // Returning right after the insert stops the foreach from carrying on over
                        // a log that has just changed.
                        ts.EventLog.Insert(index + 1, connectEvent);
                        return;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Removes only the first BlowerOn whose Duration, not its relative time, is zero, and
        /// returns at once so the foreach does not continue over the changed log.
        /// </summary>
        private static void RemoveBlowerOn(TherapySession ts)
        {
            int index = 0;
            foreach (DeviceEvent deviceEvent in ts.EventLog)
            {
                StateChangeEvent stateEvent = deviceEvent as StateChangeEvent;
                if (stateEvent != null)
                {
                    if (stateEvent.Type == StateChangeEventType.BlowerOn && stateEvent.Duration == TimeSpan.FromSeconds(0))
                    {
                        ts.EventLog.RemoveAt(index);
                        return;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Removes only the first PatientConnect that has both a zero duration and a zero relative
        /// time, returning right after the removal just as RemoveBlowerOn does.
        /// </summary>
        private static void RemovePatientReConnect(TherapySession ts)
        {
            int index = 0;
            foreach (DeviceEvent deviceEvent in ts.EventLog)
            {
                StateChangeEvent stateEvent = deviceEvent as StateChangeEvent;
                if (stateEvent != null)
                {
                    if (stateEvent.Type == StateChangeEventType.PatientConnect
                        && stateEvent.Duration == TimeSpan.FromSeconds(0)
                        && stateEvent.EventRelativeTime == TimeSpan.FromSeconds(0))
                    {
                        ts.EventLog.RemoveAt(index);
                        return;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// The same event objects end up in both logs. Each one's relative time is shifted by the
        /// gap, so the source session's events are changed as well.
        /// </summary>
        private static void MoveEvents(TherapySession target, TherapySession source, TimeSpan firstToSecond)
        {
            foreach (DeviceEvent deviceEvent in source.EventLog)
            {
                // A source event at 10 min with a gap of 1 h 30 min becomes 1 h 40 min in the
                // target log.
                deviceEvent.EventRelativeTime += firstToSecond;
                target.EventLog.Add(deviceEvent);
            }
        }
        
        /// <summary>
        /// Profile sessions become the base session list. Each trend session then either adds its
        /// first statistic to a session starting within the match window, or is added as a new
        /// session. Finally the pressure events and histograms of every session are normalised.
        /// </summary>
        private static void ConvertAdvancedComplianceCDB(PatientTherapyDeviceData ptd, SleepDeviceCDB sdCDB)
        {
            ptd.InteractionType = sdCDB.ProfileSessions.InteractionType;
            ptd.Sessions = new TherapySessions(sdCDB.ProfileSessions.InteractionType);

            foreach (TherapySession profileSession in sdCDB.ProfileSessions)
            {
                // CPaP-mode sessions use 30 as the first conversion argument and other sessions
                // use 60; the second argument is 30 in both cases.
                TherapySession durationSession = TherapyDeviceDataFactory.EpisodicToDurationBasedSession(profileSession, profileSession.IsSessionCPaPMode ? 30 : 60, 30);
                ptd.Sessions.Add(durationSession);
            }

            // The inner search runs over ptd.Sessions as it grows, so a later trend session can
            // also match a trend session added earlier because it found no profile match.
            foreach (TherapySession trendSession in sdCDB.LongTermTrendSessions)
            {
                bool matched = false;
                foreach (TherapySession session in ptd.Sessions)
                {
                    TimeSpan startDifference = session.SessionStartTime - trendSession.SessionStartTime;
                    // The match is inclusive: start times 5 s apart match, 6 s apart do not. Only
                    // the first matching session is used.
                    if (Math.Abs(startDifference.TotalSeconds) <= SESSION_START_MATCH_WINDOW_IN_SECONDS)
                    {
                        // A matched trend session without statistics adds nothing, but it still
                        // counts as matched and is not added as a separate session.
                        if (trendSession.SessionStatistics != null && trendSession.SessionStatistics.Count >= 1)
                        {
                            session.AddStatistics(trendSession.SessionStatistics[0]);
                        }
                        matched = true;
                        break;
                    }
                }
                if (!matched)
                {
                    TherapySession durationSession = TherapyDeviceDataFactory.EpisodicToDurationBasedSession(trendSession, trendSession.IsSessionCPaPMode ? 30 : 60, 30);
                    ptd.Sessions.Add(durationSession);
                }
            }

            // Pressure change events are gathered first, because the seconds-at-pressure counters
            // below are totals over these events.
            foreach (TherapySession session in ptd.Sessions)
            {
                IList<PressureChangeEvent> pressureChanges = new List<PressureChangeEvent>();
                foreach (DeviceEvent deviceEvent in session.EventLog)
                {
                    PressureChangeEvent pressureChange = deviceEvent as PressureChangeEvent;
                    if (pressureChange != null)
                    {
                        // Outside bi-level mode every pressure change is relabelled Cpap, changing
                        // the event in place so that it matches the Cpap histogram counters below.
                        if (!session.IsSessionBiLevelMode)
                        {
                            pressureChange.Type = PressureChangeEventType.Cpap;
                        }
                        pressureChanges.Add(pressureChange);
                    }
                }

                // The statistics list is swapped for an empty one and rebuilt. Non-histogram
                // statistics are kept in order, and each pressure histogram is replaced by a
                // filtered copy.
                List<SessionStatisticData> statistics = session.SessionStatistics;
                session.SessionStatistics = new List<SessionStatisticData>();
                foreach (SessionStatisticData statistic in statistics)
                {
                    PressureHistogram sourceHistogram = statistic as PressureHistogram;
                    if (sourceHistogram == null)
                    {
                        session.SessionStatistics.Add(statistic);
                    }
                    else
                    {
                        PressureHistogram histogram = new PressureHistogram(sourceHistogram.HistogramStartTime);
                        foreach (HistogramCountersAtPressure counters in sourceHistogram)
                        {
                            // Outside bi-level mode only Ipap and Cpap counters survive, and Ipap
                            // counters are relabelled Cpap. Bi-level histograms keep every counter
                            // with its own type.
                            if (!session.IsSessionBiLevelMode)
                            {
                                if (counters.HistogramPressureType != PressureType.Ipap && counters.HistogramPressureType != PressureType.Cpap)
                                {
                                    continue;
                                }
                                counters.HistogramPressureType = PressureType.Cpap;
                            }
                            histogram.Add(counters);
                            // The counter object is shared with the source histogram, so the
                            // seconds-at-pressure statistic is added to that same object.
                            uint secondsAtPressure = GetSecondsAtPressure(pressureChanges, counters);
                            counters.Add(new HistogramCounterStatistic(HistogramCounterTypes.SecondsAtPressure, secondsAtPressure));
                        }
                        session.SessionStatistics.Add(histogram);
                    }
                }
            }
        }

        /// <summary>
        /// Adds up the whole seconds of every pressure change whose pressure equals the counter's
        /// pressure exactly and whose type matches the counter's type. With Cpap events at pressure
        /// 10 lasting 120 s and 300 s and one at pressure 12, a Cpap counter at 10 gets 420; a
        /// counter with no matching events gets 0.
        /// </summary>
        private static uint GetSecondsAtPressure(IList<PressureChangeEvent> pces, HistogramCountersAtPressure histoAt)
        {
            int pressure = histoAt.Pressure;
            PressureType pressureType = histoAt.HistogramPressureType;
            uint seconds = 0;
            foreach (PressureChangeEvent pce in pces)
            {
                bool typeMatches = (pce.Type == PressureChangeEventType.Ipap && pressureType == PressureType.Ipap)
                                || (pce.Type == PressureChangeEventType.Epap && pressureType == PressureType.Epap)
                                || (pce.Type == PressureChangeEventType.Cpap && pressureType == PressureType.Cpap);
                if (typeMatches && pce.Pressure == pressure)
                {
                    // Each duration is cut to whole seconds before it is added, so fractions are
                    // dropped per event and never carried over.
                    seconds += (uint)pce.Duration.TotalSeconds;
                }
            }
            return seconds;
        }

         /// <summary>
         /// Works like the sleep-device overload but uses 120 and 120 as the conversion arguments
         /// and leaves histograms untouched. A matched trend session adds its first statistic
         /// directly.
         /// </summary>
         private static void ConvertAdvancedComplianceCDB(PatientTherapyDeviceData ptd, VentilatorCDB ventCDB)
        {
            ptd.InteractionType = ventCDB.ProfileSessions.InteractionType;
            ptd.Sessions = new TherapySessions(ventCDB.ProfileSessions.InteractionType);

            foreach (TherapySession profileSession in ventCDB.ProfileSessions)
            {
                TherapySession durationSession = TherapyDeviceDataFactory.EpisodicToDurationBasedSession(profileSession, 120, 120);
                ptd.Sessions.Add(durationSession);
            }

            foreach (TherapySession trendSession in ventCDB.LongTermTrendSessions)
            {
                bool matched = false;
                foreach (TherapySession session in ptd.Sessions)
                {
                    TimeSpan startDifference = session.SessionStartTime - trendSession.SessionStartTime;
                    if (Math.Abs(startDifference.TotalSeconds) <= SESSION_START_MATCH_WINDOW_IN_SECONDS)
                    {
                        session.AddStatistics(trendSession.SessionStatistics[0]);
                        matched = true;
                        break;
                    }
                }
                if (!matched)
                {
                    TherapySession durationSession = TherapyDeviceDataFactory.EpisodicToDurationBasedSession(trendSession, 120, 120);
                    ptd.Sessions.Add(durationSession);
                }
            }

            // Minute-ventilation values are generated only for VentilatorCDBv1 blocks.
            if (ventCDB is VentilatorCDBv1)
            {
                TherapyDeviceDataFactory.GenerateMinuteVentForVentilator(ptd.Sessions);
            }
        }

        #region SmartCard loading logic
        /// <summary>
        /// Parses the single simple-compliance region into therapy sessions and questionnaires. A
        /// format error is rethrown with a "CDB - SimpleComplianceEventCDB" prefix, and an empty
        /// region gives empty collections rather than nulls.
        /// </summary>
        private CardDataBlock CreateBasicCDB(byte[] data, int dataHead, int dataTail)
        {
            // Slot 0 collects TherapySession records and slot 1 collects questionnaire records.
            // ParseSessions routes each record to the slot whose Type equals its event code, and
            // any other code is a format error.
            RawSessions[] rawSessionsdata = new RawSessions[2];

            RawSessions rawSessions = new RawSessions(RawSessions.EventCodes.TherapySession);
            rawSessionsdata[0] = rawSessions;
			
            TherapySessions therapySessions = null;

            RawSessions rawQuestionnaires = new RawSessions(RawSessions.EventCodes.TherapyQuestionsAnwsers);
            rawSessionsdata[1] = rawQuestionnaires;
			
            QuestionnairesData fosqQuestionnaires = null;
          	
            RawSessions invalidSessions = new RawSessions(RawSessions.EventCodes.Unknown);
            try
            {
                // The out parameter replaces the placeholder invalidSessions created above. The
                // circular limits are the configured block bounds, and head and tail are the
                // inclusive window from Create.
                ParseSessions(rawSessionsdata,out invalidSessions, data, cdblockStart, cdblockEnd, dataHead, dataTail);
                if (rawSessionsdata[0].Count > 0)//any sessions to convert?
                {
                    SimpleComplianceEventCDBFactory simpleComplianceEventCDBFactory = new SimpleComplianceEventCDBFactory(cdbVersion);
                    therapySessions = simpleComplianceEventCDBFactory.Create(rawSessionsdata[0]); 
                }
                else
                {
                    therapySessions = new TherapySessions(InteractionTypes.SimpleComplianceEventCDB);
                }
                if (rawSessionsdata[1].Count > 0)//any FOSQ sessions to convert?
                {
                    fosqQuestionnaires = FOSQuestionnaireFactory.Create(rawSessionsdata[1]);
                }
                else
                {
                    fosqQuestionnaires = new QuestionnairesData();
                }
            }
            catch (InvalidSmartcardFormatException ex)
            {
                throw new InvalidSmartcardFormatException("CDB - SimpleComplianceEventCDB " + ex.Message);
            }
            // Invalid records, such as ones with a bad sequence number or a duplicate start, are
            // kept on the block next to the valid data.
            return new SimpleComplianceEventCDB(cdbVersion, therapySessions, fosqQuestionnaires, invalidSessions);
        }

       

        /// <summary>
        /// Builds an AutoCPAP block from three regions found through the detail block: profile
        /// records in its PCB region, histograms in HCB, and trend plus questionnaire records in
        /// FCCB.
        /// </summary>
        private CardDataBlock CreateAutoCPAPCDB(byte[] data, SleepDeviceDataFactory sleepDeviceDataFactory, SleepDeviceHistogramFactory sleepDeviceHistogramFactory)
        {
            DetailDataBlock ddcb = new DetailDataBlock();
            // The detail block is read at cdblockStart and must be filled before either region can
            // be parsed, since both use its boundaries.
            sleepDeviceDataFactory.createDDCB(ddcb, data, (int)cdblockStart);

            RawSessions[] shortTermDataBlock = new RawSessions[1];
            RawSessions shortTermData_DS = new RawSessions(RawSessions.EventCodes.CpapProfile);
            shortTermDataBlock[0] = shortTermData_DS;
            RawSessions invalidShortTermSessions_DS;
            TherapySessions therapySessions_DS_ST = null;
            processSleepDeviceShortTermSessions(data, sleepDeviceDataFactory, sleepDeviceHistogramFactory, ddcb, shortTermDataBlock, out invalidShortTermSessions_DS, InteractionTypes.AutoCPAP, ref therapySessions_DS_ST);

            RawSessions[] longTermDataBlock = new RawSessions[2];
            RawSessions longTermData_DS = new RawSessions(RawSessions.EventCodes.CpapTrend);
            longTermDataBlock[0] = longTermData_DS;
            RawSessions fosPseudoSessions = new RawSessions(RawSessions.EventCodes.TherapyQuestionsAnwsers);
            longTermDataBlock[1] = fosPseudoSessions;
            RawSessions invalidLongTermSessions_DS;
            TherapySessions therapySessions_DS_LT = null;
            QuestionnairesData fosqQuestionnaires = null;
            processSleepDeviceLongTermSessions(data, sleepDeviceDataFactory, ddcb, longTermDataBlock, out invalidLongTermSessions_DS, InteractionTypes.AutoCPAP, ref therapySessions_DS_LT, ref fosqQuestionnaires);

            // Device modes are merged across the short-term and long-term sets only when both hold
            // at least one session.
            if (therapySessions_DS_ST != null && therapySessions_DS_LT != null && therapySessions_DS_ST.Count > 0 && therapySessions_DS_LT.Count > 0)
            {
                sleepDeviceDataFactory.MergeDeviceModes(therapySessions_DS_ST, therapySessions_DS_LT);
            }

            return new SmartAutoCPAPCDB(cdbVersion, therapySessions_DS_ST, therapySessions_DS_LT, fosqQuestionnaires, invalidShortTermSessions_DS, invalidLongTermSessions_DS);
        }



        /// <summary>
        /// Follows the same steps as CreateAutoCPAPCDB, but the short-term and long-term event
        /// codes and the class of the returned block depend on which of the three SleepXPaP
        /// versions is configured.
        /// </summary>
        private CardDataBlock CreateSleepXPAPCDB(byte[] data, SleepDeviceDataFactory sleepDeviceDataFactory, SleepDeviceHistogramFactory sleepDeviceHistogramFactory)
        {
            DetailDataBlock ddcb = new DetailDataBlock();
            sleepDeviceDataFactory.createDDCB(ddcb, data, (int)cdblockStart);

            RawSessions[] shortTermDataBlock = new RawSessions[1];
            RawSessions shortTermData_DS = null;
            // An unlisted version would leave the slot null. Create only reaches this method for
            // the three listed versions.
            switch (cdbVersion)
            {
                case CardDataBlockVersion.SleepXPaP:
                    shortTermData_DS = new RawSessions(RawSessions.EventCodes.SleepXpap);
                    break;
                case CardDataBlockVersion.SleepXPaP2:
                    shortTermData_DS = new RawSessions(RawSessions.EventCodes.SleepAuto);
                    break;
                case CardDataBlockVersion.SleepXPaP3:
                    shortTermData_DS = new RawSessions(RawSessions.EventCodes.SleepXpap3);
                    break;
            }
            shortTermDataBlock[0] = shortTermData_DS;
            RawSessions invalidShortTermSessions_DS;
            TherapySessions therapySessions_DS_ST = null;
            processSleepDeviceShortTermSessions(data, sleepDeviceDataFactory, sleepDeviceHistogramFactory, ddcb, shortTermDataBlock, out invalidShortTermSessions_DS, InteractionTypes.Sleep, ref therapySessions_DS_ST);

            RawSessions[] longTermDataBlock = new RawSessions[2];
            RawSessions longTermData_DS = null;
            switch (cdbVersion)
            {
                case CardDataBlockVersion.SleepXPaP:
                    longTermData_DS = new RawSessions(RawSessions.EventCodes.XPapDay);
                    break;
                case CardDataBlockVersion.SleepXPaP2:
                    longTermData_DS = new RawSessions(RawSessions.EventCodes.SleepAutoDay);
                    break;
                case CardDataBlockVersion.SleepXPaP3:
                    longTermData_DS = new RawSessions(RawSessions.EventCodes.XPap3Day);
                    break;
            }
            longTermDataBlock[0] = longTermData_DS;
            RawSessions fosPseudoSessions = new RawSessions(RawSessions.EventCodes.TherapyQuestionsAnwsers);
            longTermDataBlock[1] = fosPseudoSessions;
            RawSessions invalidLongTermSessions_DS;
            TherapySessions therapySessions_DS_LT = null;
            QuestionnairesData fosqQuestionnaires = null;
            processSleepDeviceLongTermSessions(data, sleepDeviceDataFactory, ddcb, longTermDataBlock, out invalidLongTermSessions_DS,  InteractionTypes.Sleep, ref therapySessions_DS_LT, ref fosqQuestionnaires);

            if (therapySessions_DS_ST != null && therapySessions_DS_LT != null && therapySessions_DS_ST.Count > 0 && therapySessions_DS_LT.Count > 0)
            {
                sleepDeviceDataFactory.MergeDeviceModes(therapySessions_DS_ST, therapySessions_DS_LT);
            }            

            switch (cdbVersion)
            {
                case CardDataBlockVersion.SleepXPaP:
                    return new SleepXPaPCDBv1(cdbVersion, therapySessions_DS_ST, therapySessions_DS_LT, fosqQuestionnaires, invalidShortTermSessions_DS, invalidLongTermSessions_DS);
                case CardDataBlockVersion.SleepXPaP2:
                    return new SleepXPaPCDBv2(cdbVersion, therapySessions_DS_ST, therapySessions_DS_LT, fosqQuestionnaires, invalidShortTermSessions_DS, invalidLongTermSessions_DS);
                case CardDataBlockVersion.SleepXPaP3:
                    return new SleepXPaPCDBv3(cdbVersion, therapySessions_DS_ST, therapySessions_DS_LT, fosqQuestionnaires, invalidShortTermSessions_DS, invalidLongTermSessions_DS);
                // The default branch is reached only if this method is called for some other
                // version.
                default:
                    throw new InvalidSmartcardFormatException("Unrecognized CDB Version.");
            }
        }

        /// <summary>
        /// Parses the ventilator profile region (PCB) and the trend and questionnaire region (FCCB)
        /// located by the detail block. Event codes, interaction type and the final block class all
        /// come from the version-specific factory.
        /// </summary>
        private CardDataBlock CreateVentilatorCDB(byte[] data, VentilatorCDBFactory ventFactory)
        {
            TherapySessions therapySessions_DS_VP_S = null;
            TherapySessions therapySessions_DS_VP_T = null;
            QuestionnairesData fosqQuestionnaires = null;

            RawSessions invalidVentProSessions = null;
            RawSessions ventProSessions = new RawSessions(ventFactory.ProfileEventCode);
            DetailDataBlock vddcb = new DetailDataBlock();
            // The detail block must be filled before the calls below, since both ParseSessions
            // calls take their bounds and head and tail from its PCB and FCCB entries.
            ventFactory.CreateVDCB(vddcb, data, (int)cdblockStart);
            RawSessions[] ShortTermSessions = new RawSessions[1];
            ShortTermSessions[0] = ventProSessions;
            // There is no try/catch here, so format errors from either ventilator region propagate
            // without an added prefix.
            ParseSessions(ShortTermSessions, out invalidVentProSessions, data, vddcb.PCB.BlockLoBoundary, vddcb.PCB.BlockHiBoundary, (int)vddcb.PCB.BeginData, (int)vddcb.PCB.EndData);            
            if (ShortTermSessions[0].Count > 0) 
            {
                therapySessions_DS_VP_S = ventFactory.CreateProfile(ShortTermSessions[0], ventFactory.InteractionType); 
            }
            else
            {
                therapySessions_DS_VP_S = new TherapySessions(ventFactory.InteractionType);
            }


            RawSessions invalidVentTrnSessions = null;
            RawSessions ventTrnSessions = new RawSessions(ventFactory.TrendEventCode);
            RawSessions fosPseudoSessions = new RawSessions(ventFactory.FosqEventCode);
            RawSessions[] longTermSessions = new RawSessions[2];
            longTermSessions[0] = ventTrnSessions;
            longTermSessions[1] = fosPseudoSessions;
            ParseSessions(longTermSessions, out invalidVentTrnSessions, data, vddcb.FCCB.BlockLoBoundary, vddcb.FCCB.BlockHiBoundary, (int)vddcb.FCCB.BeginData, (int)vddcb.FCCB.EndData);
            if (longTermSessions[0].Count > 0)
            {
                therapySessions_DS_VP_T = ventFactory.CreateTrend(longTermSessions[0], ventFactory.InteractionType); 
            }
            else
            {
                therapySessions_DS_VP_T = new TherapySessions(ventFactory.InteractionType);
            }
            if (longTermSessions[1].Count > 0)//any FOSQ sessions to convert?
            {
                fosqQuestionnaires = FOSQuestionnaireFactory.Create(longTermSessions[1]);                                
            }
            else
            {
                fosqQuestionnaires = new QuestionnairesData();
            }
            // The factory builds the version-specific ventilator block from the profile sessions,
            // trend sessions, questionnaires and both invalid-record lists.
            return ventFactory.Create(cdbVersion, therapySessions_DS_VP_S, therapySessions_DS_VP_T, fosqQuestionnaires, invalidVentProSessions, invalidVentTrnSessions);
        }

        /// <summary>
        /// Parses the PCB region into profile sessions and attaches histograms from the HCB region.
        /// With no profile records it returns an empty session set of dataType, and the histogram
        /// region is not read.
        /// </summary>
        private void processSleepDeviceShortTermSessions(byte[] data, SleepDeviceDataFactory sleepDeviceDataFactory, SleepDeviceHistogramFactory sleepDeviceHistogramFactory,
                                                          DetailDataBlock ddcb, RawSessions[] shortTermDataBlock,
                                                          out RawSessions invalidSessions, InteractionTypes dataType, ref TherapySessions stSessions)
        {
            stSessions = null;
            ParseSessions(shortTermDataBlock, out invalidSessions, data, ddcb.PCB.BlockLoBoundary, ddcb.PCB.BlockHiBoundary, (int)ddcb.PCB.BeginData, (int)ddcb.PCB.EndData);
            if (shortTermDataBlock[0].Count > 0)//any sessions to convert?
            {
                stSessions = sleepDeviceDataFactory.CreateProfile(shortTermDataBlock[0], dataType);
                // The HCB entry's item count, not its end position, is passed as the last
                // argument.
                ArrayList rawHistograms = sleepDeviceHistogramFactory.getHistograms(data, ddcb.HCB.BlockLoBoundary, ddcb.HCB.BlockHiBoundary, (int)ddcb.HCB.BeginData, (int)ddcb.HCB.NumberItems);                
                sleepDeviceDataFactory.MergeHistograms(ref stSessions,rawHistograms);
            }
            else
            {
                stSessions = new TherapySessions(dataType);
            }
        }

        /// <summary>
        /// Parses the FCCB region into trend sessions (slot 0) and questionnaires (slot 1),
        /// creating empty collections when a slot is empty. A format error is rethrown with a "CDB
        /// - Long Term: " prefix.
        /// </summary>
        private void processSleepDeviceLongTermSessions(byte[] data, SleepDeviceDataFactory sleepDeviceDataFactory,
                                                         DetailDataBlock ddcb, RawSessions[] longTermDataBlock,
                                                         out RawSessions invalidSessions, InteractionTypes dataType, ref TherapySessions ltSessions, ref QuestionnairesData fosqQuestionnaires)
        {
            ltSessions = null;
            fosqQuestionnaires = null;
            try
            {
                ParseSessions(longTermDataBlock, out invalidSessions, data, ddcb.FCCB.BlockLoBoundary, ddcb.FCCB.BlockHiBoundary, (int)ddcb.FCCB.BeginData, (int)ddcb.FCCB.EndData);
                if (longTermDataBlock[0].Count > 0)//any sessions to convert?
                {
                    ltSessions = sleepDeviceDataFactory.CreateTrend( longTermDataBlock[0], dataType); 
                }
                else
                {
                    ltSessions = new TherapySessions(dataType);
                }
                if (longTermDataBlock[1].Count > 0)//any FOSQ sessions to convert?
                {
                    fosqQuestionnaires = FOSQuestionnaireFactory.Create(longTermDataBlock[1]);
                }
                else
                {
                    fosqQuestionnaires = new QuestionnairesData();
                }
            }
            catch (InvalidSmartcardFormatException ex)
            {
                throw new InvalidSmartcardFormatException("CDB - Long Term: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads records from the circular region between head and tail and adds each valid one to
        /// the list whose Type matches its event code. Records that fail the version check or
        /// repeat the previous start time go to invalidSessions.
        /// </summary>
        private void ParseSessions(RawSessions[] sessionsByEventCode, out RawSessions invalidSessions, byte[] data, uint blockLoBoundary, uint blockHiBoundary, int dataHead, int dataTail)
        {
            // invalidSessions is set before the boundary check, so callers get an empty list
            // rather than null even when nothing is parsed.
            invalidSessions = new RawSessions(RawSessions.EventCodes.Unknown);
 
            RawSession currentSessionData = null;
            RawSession prevSessionData = null;
            RawSessions.EventCodes currentEventCode;
            bool thereAreMoreSessions = false;
            bool augmentVersionDetected = false;
            bool validSessionEncountered = false;

            // When the lower boundary is above the tail, no parsing is done and every target list
            // stays as it was passed in.
            if (blockLoBoundary <= dataTail)
            {
                DataBlockAsCircularQ cdblkData = new DataBlockAsCircularQ(data, blockLoBoundary, blockHiBoundary, dataHead, dataTail);
                OneTimeCircularQEnumerator blkDataEnum = (OneTimeCircularQEnumerator)cdblkData.GetEnumerator();
                do
                {
                    validSessionEncountered = false;
                    augmentVersionDetected = false;

                    // ParseSession reads the next record and returns false when the data is used
                    // up, so the record from that last call is never stored.
                    thereAreMoreSessions = ParseSession(blkDataEnum, out currentEventCode, ref currentSessionData, ref augmentVersionDetected);
                    if (thereAreMoreSessions)
                    {
                        // A record without the version marker is kept only as an invalid record
                        // with an InvalidSequenceNumber status.
                        if (!augmentVersionDetected)
                        {
                            currentSessionData.ErrorStatus = SessionErrorStatus.InvalidSequenceNumber;
                            invalidSessions.AddSession(currentSessionData);
                        }
                        else if ((prevSessionData != null) && (currentSessionData != null) && (currentSessionData.TimeStamp == prevSessionData.TimeStamp))//duplicate Session
                        {
                            // Duplicates are compared only with the last accepted record. If
                            // length and checksum also match, the new copy is dropped. If they
                            // differ, the earlier copy is also removed from its list, since
                            // neither can be trusted.
                            if (currentSessionData.Data.Count == prevSessionData.Data.Count && currentSessionData.Checksum == prevSessionData.Checksum)                            
                            {
                                Log.LogWarn("Duplicate therapy session encountered in SmartCard.  Therapy session discarded.", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);                                
                            }
                            else
                            {
                                for (int i = 0; i < sessionsByEventCode.Length; i++)
                                {
                                    if (sessionsByEventCode[i].Type == currentEventCode)
                                    {
                                        sessionsByEventCode[i].RemoveSession(prevSessionData);
                                        break;
                                    }
                                }
                                Log.LogWarn("Duplicate therapy session encountered in SmartCard.  Multiple therapy sessions discarded.", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);                                
                            }
                            
                            // In both duplicate cases the current record is stored as invalid, and
                            // prevSessionData still refers to the earlier record.
                            currentSessionData.ErrorStatus = SessionErrorStatus.DuplicateSessionStartTime;
                            invalidSessions.AddSession(currentSessionData);
                        }
                        else
                        {
                            // Only an accepted record becomes prevSessionData, and only then is
                            // currentSessionData cleared.
                            for (int i = 0; i < sessionsByEventCode.Length; i++)
                            {
                                if (sessionsByEventCode[i].Type == currentEventCode)
                                {
                                    sessionsByEventCode[i].AddSession(currentSessionData);
                                    validSessionEncountered = true;
                                    break;
                                }
                            }
                            // An event code with no matching target list stops the whole parse
                            // with a format exception.
                            if (!validSessionEncountered)
                            {
                                throw new InvalidSmartcardFormatException("CDB - Unexpected Event Type");
                            }
                            prevSessionData = currentSessionData;
                            currentSessionData = null;
                        }
                    }
                } while (thereAreMoreSessions == true);
            }
        }
		/// <summary>
		/// The last element is the stored checksum, so an empty list makes the final index -1 and
		/// the read fails.
		/// </summary>
		private static bool ValidateSessionChecksum(ArrayList possibleSession)
        {
            // The sum starts at 0xfe for the start marker, adds every byte except the checksum,
            // and adds 0xfe data bytes twice because each was stored doubled. Example: bytes 01,
            // fe and a checksum: fe+01=ff, +fe=fd, +fe=fb in byte arithmetic, so the checksum must
            // be fb.
            byte calcedChecksum = (byte)PacketMarkers.StartChar;
            for (int i = 0; i < possibleSession.Count - 1; i++)
            {
                calcedChecksum += (byte)possibleSession[i];
                if ((byte)possibleSession[i] == (byte)PacketMarkers.StartChar)
                {
                    calcedChecksum += (byte)possibleSession[i];
                }
            }
            return ((calcedChecksum == (byte)possibleSession[possibleSession.Count - 1]));          
        }
        #region Syncronization code
        /// <summary>
        /// Collects bytes into possibleSession up to the next single 0xfe, keeping one 0xfe for
        /// each doubled pair. It returns true on every path, including when the data ends.
        /// </summary>
        private static bool FindValidEndSession(OneTimeCircularQEnumerator qEnumerator, ArrayList possibleSession)
        {
            bool found = false;
            byte value;
            bool validReadOperation=new bool();
            do
            {
                // FindMarker adds the bytes before the marker but not the marker itself.
                if ((qEnumerator.AnythingLeft) && FindMarker((byte)PacketMarkers.StartChar, qEnumerator, possibleSession))
                {

                    // An invalid peek means no byte follows the marker; the enumerator is rewound
                    // and the scan ends there.
                    value = qEnumerator.Peek(ref validReadOperation);
                    if (!validReadOperation)
                    {
                        qEnumerator.ReWind();
                        found = true;//end of data
                    }
                    else if (value != (byte)PacketMarkers.StartChar)
                    {
                        found = true;
                    }
                    else
                    {
                        // A doubled 0xfe is data: one copy is added to the session, and the
                        // enumerator moves past both before looking again.
                        qEnumerator.MoveNext();
                        //add 0xfe to possible session
                        possibleSession.Add(qEnumerator.Current);
                        qEnumerator.MoveNext();
                    }
                }
                else
                {
                    found = true;//end of data
                }

            } while (!found);
            return found;
        }

        /// <summary>
        /// Leaves the enumerator on a single 0xfe, meaning a marker not followed by another 0xfe,
        /// and returns true. It returns false if the data ends first. For bytes 10 fe fe 22 fe 05
        /// it skips 10, steps over the pair, skips 22, and stops on the fe before 05.
        /// </summary>
        private static bool FindValidStartSession(OneTimeCircularQEnumerator qEnumerator)
        {
            bool found = false;
            byte value;
            bool moveNext;
            bool validReadOpearation=false;
            do
            {
                if (qEnumerator.AnythingLeft && FindMarker((byte)PacketMarkers.StartChar, qEnumerator))
                {
                    value = qEnumerator.Peek(ref validReadOpearation);
                    if (!validReadOpearation)
                    {
                        break;
                    }
                    // A pair of 0xfe bytes is a data byte, not a boundary, so the enumerator moves
                    // two places and the search goes on.
                    if (value == (byte)PacketMarkers.StartChar)
                    {
                        moveNext = qEnumerator.MoveNext();
                        if (moveNext == true)
                        {
                            moveNext = qEnumerator.MoveNext();
                        }
                        if (moveNext == false)
                        {
                            break;
                        }
                    }
                    else
                    {
                        found = true;
                    }
                }
                else
                {
                    break;
                }
            } while (!found);
            return found;
        }
        /// <summary>
        /// Checks the current byte before moving, so an enumerator already on the marker returns
        /// true without advancing. It returns false when MoveNext runs out before a marker is
        /// found.
        /// </summary>
        private static bool FindMarker(byte desiredMarker, OneTimeCircularQEnumerator qEnumerator)
        {
            for (byte cel = (byte)qEnumerator.Current; cel != desiredMarker; cel = (byte)qEnumerator.Current)
            {
                if (!qEnumerator.MoveNext())
                {
                    return false;
                }           
            }
            return true;
        }
        /// <summary>
        /// Works like the overload above, but appends each byte it passes over to possibleSession.
        /// The marker byte it stops on is not added.
        /// </summary>
        private static bool FindMarker(byte desiredMarker, OneTimeCircularQEnumerator qEnumerator, ArrayList possibleSession)
        {
            for (byte cel = (byte)qEnumerator.Current; cel != desiredMarker; cel = (byte)qEnumerator.Current)
            {
                possibleSession.Add(qEnumerator.Current);
                if (!qEnumerator.MoveNext())
                {

                    return false;//end of data
                }
            }
            return true;
        }
        #endregion
        #endregion
    } 
}
