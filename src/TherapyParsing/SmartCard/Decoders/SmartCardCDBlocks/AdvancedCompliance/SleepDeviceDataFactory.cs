namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.AdvancedCompliance
{
    using System;
    using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;

    using CalveLin.TherapyDataContainers;
    using CalveLin.TherapyDataContainers.Base;
    using CalveLin.TherapyDataContainers.PTD;
    using Encore.Utilities;
    using CalveLin.TherapyDataContainers.PTD.Statistics.Histogram;
    using Encore.Logger;

    /// <summary>
    /// A factory childed off of the SmartCardDataFactory. There are generic patterns between
    /// all devices but this class defined some generics for the therapy device
    /// specific classes.
    /// </summary>
    public abstract class SleepDeviceDataFactory
    {
        /// <summary>
        /// The section is set while a session is being parsed and returns to NA only when parsing
        /// finishes normally. If a record parser throws, it stays on profile or trend.
        /// </summary>
        protected enum ParseSection { profile, trend, NA };
        protected SleepDeviceDataFactory.ParseSection sectionBeingParsed;

        protected uint cdbVersion;

        /// <summary>
        /// Within this class, the version is used only to label checksum and version error
        /// messages.
        /// </summary>
        public SleepDeviceDataFactory(uint CDBVersion)
        {
            cdbVersion = CDBVersion;
            sectionBeingParsed = SleepDeviceDataFactory.ParseSection.NA;
        }

        #region abstract methods needed for parsing a profile log
        /// <summary>
        /// This property returns the therapy devices specific profile log event byte
        /// </summary>
        protected abstract uint ProfileStopEvent { get; }

        /// <summary>
        /// This property returns the data source assigned to the parsed sessions
        /// </summary>
        protected abstract DeviceDataSource ParsingDeviceDataSource { get; }

        /// <summary>
        /// Determines if an integer value is a transition record for the devices.
        /// </summary>
        /// <param name="val">integer value to check</param>
        /// <returns>bool</returns>
        protected abstract bool transitionRecord(uint val);

        /// <summary>
        /// Determines if an integer value is a settings change record for the devices.
        /// </summary>
        /// <param name="val">integer value to check</param>
        /// <returns>bool</returns>
        protected abstract bool settingsChangeRecord(uint val);

        /// <summary>
        /// Parses a settings change record.
        /// </summary>
        /// <param name="profileSession">therapy device session object will manipulated based on the val setting</param>
        /// <param name="settingsVal">integer value of the actual settings change value to be parsed</param>
        /// <param name="settingsLogic">UniqueSettingsEventLogic object that is used to ensure that a settings change event is only triggered when an actual setting
        /// has changed and not just because</param>
        protected abstract void parseSettingsChange(TherapySession profileSession, uint settingsVal, UniqueSettingsEventLogic settingsLogic);

        /// <summary>
        /// Parses a transition change record.
        /// </summary>
        /// <param name="profileSession">therapy device session object will manipulated based on the val setting</param>
        /// <param name="transitionVal">integer value of the actual settings change value to be parsed</param>
        /// <param name="settingsLogic">UniqueSettingsEventLogic object that is used to ensure that a settings change event is only triggered when an actual setting
        /// has changed and not just because</param>
        protected abstract void parseTransitionChange(TherapySession profileSession, uint transitionVal, UniqueSettingsEventLogic settingsLogic);

        /// <summary>
        /// Parses a pressure value record.
        /// </summary>
        /// <param name="updatedRelTime">Determines if the relative time for the new data values should be updated or not.</param>
        /// <param name="profileSession">therapy device session object will manipulated based on the val setting</param>
        /// <param name="encodedPressureVal">integer encoded pressure</param>
        /// <returns>bool - result of check to see if the relative time for the new data values should be updated or not.</returns>
        protected abstract bool parsePressure(bool updatedRelTime, TherapySession profileSession, uint encodedPressureVal);

        /// <summary>
        /// Parses a leak value record.
        /// </summary>
        /// <param name="updatedRelTime">Determines if the relative time for the new data values should be updated or not.</param>
        /// <param name="profileSession">therapy device session object will manipulated based on the val setting.</param>
        /// <param name="leakVal">integer encoded leak</param>
        /// <returns>bool - result of check to see if the relative time for the new data values should be updated or not.</returns>
        protected abstract bool parseLeak(bool updatedRelTime, TherapySession profileSession, uint leakVal);

        /// <summary>
        /// Parses an event record.
        /// </summary>
        /// <param name="updatedRelTime">Determines if the relative time for the new data values should be updated or not.</param>
        /// <param name="profileSession">therapy device session object will manipulated based on the val setting.</param>
        /// <param name="eventVal">integer encoded event.</param>
        /// <param name="snoreVal">integer encoded snore.</param>
        /// <returns>bool - result of check to see if the relative time for the new data values should be updated or not.</returns>
        protected abstract bool parseEvent(bool updatedRelTime, TherapySession profileSession, uint eventVal, uint snoreVal);

        //Shifting longs left and right and then masking
        protected abstract uint LeakMask { get; }
        protected abstract int LeakShift { get; }
        protected abstract uint EventMask { get; }
        protected abstract int EventShift { get; }
        protected abstract uint SnoreMask { get; }        
        protected abstract int SnoreShift { get; }        
        protected abstract uint PressureMask { get; }        
        protected abstract int PressureShift { get; }        

	#endregion

        #region abstract methods needed for parsing a trend log

        /// <summary>
        /// A trend byte equal to this code ends the trend log, and the summary is parsed starting
        /// at the next byte.
        /// </summary>
        protected abstract byte TrendSummaryCode { get; }
        protected abstract void parseTrendSummary(RawSession rawSession, int index, TherapySession trendSession);
        protected abstract void parseUsageRecord(RawSession rawSession, int index, TherapySession trendSession);

#endregion

        public abstract void MergeDeviceModes(TherapySessions profileSessions, TherapySessions trendSessions);

        /// <summary>
        /// This method is used to create therapy device session objects from the raw sessions based on
        /// parsing the profile data of the raw sessions.
        /// </summary>
        /// <param name="rawSessions">raw sessions</param>
        /// <param name="dataType">interaction type to set the therapy sessions object</param>
        /// <returns>therapy device session objects</returns>
        public virtual TherapySessions CreateProfile(RawSessions rawSessions, InteractionTypes dataType)
        {
            // A session that fails with a format error is logged and dropped, so one bad session
            // does not lose the rest. Other exception types propagate, and null sessions are
            // skipped.
            TherapySessions tSessions = new TherapySessions(dataType);

            TherapySession tSession = null;
            foreach (RawSession rawSession in rawSessions)
            {
                try
                {
                    tSession = CreateProfileSession(rawSession);
                    if (tSession == null) continue;
                    tSessions.Add(tSession);
                }
                catch (TherapyDataContainers.Exception.InvalidSmartcardFormatException tdcEx)
                {
                    Log.LogError("Unable to parse profile session.  Session discarded.", tdcEx, tdcEx.GetType());
                } 
            }   
            return tSessions;        
        }

        /// <summary>
        /// This method creates therapy device session object off of a raw session.
        /// </summary>
        /// <param name="rawSession">raw session</param>
        /// <returns>therapy device session object</returns>
        protected virtual TherapySession CreateProfileSession(RawSession rawSession)
        {
            TherapySession profileSession = null;
            UniqueSettingsEventLogic settingsLogic = new UniqueSettingsEventLogic();

            // An empty raw session counts as a format error, so CreateProfile logs it and discards
            // it.
            if (rawSession.IsEmpty)
            {
                throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB: Profile Log Empty");
            }
            try
            {
                // An out-of-range timestamp is rethrown as a format error, so the calling loop
                // drops only this session.
                System.DateTime tempTime = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);
                profileSession = new TherapySession(tempTime);
                profileSession.DataSource = ParsingDeviceDataSource;
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", aore );
            }

            uint endEventByte = ProfileStopEvent;
            int profileLoopIndex = 0;
            sectionBeingParsed = ParseSection.profile;
            // Records are two-byte words read from index 0 in steps of 2. The loop stops at the
            // first stop-event word or when get2Byte reports no more data. The stop word itself is
            // never parsed.
            for (uint val = 0;
                rawSession.get2Byte(profileLoopIndex, out val) && val != endEventByte;
                profileLoopIndex += 2)
            {
                parseProfileRecord(profileSession, val, settingsLogic);
            }// for profile data loop
            
            // Set the Session Duration to the last known relative time of an event
            profileSession.Duration = profileSession.LastEventRelativeTime;
            sectionBeingParsed = ParseSection.NA;

            return profileSession;
        }

        /// <summary>
        /// This method sets the relative time of the profile session in addition to
        /// parsing the record's eventValue into the profileSession object.
        /// 
        /// The relative time is different depending on whether the event is an
        /// actual sleep event like a Leak, Snore or Apnea, or a Pressure measurement.
        /// Sleep events have a duration part as their lowest 5 bits and pressure
        /// usually is half an hour of data that is even split on minutes.
        /// </summary>
        /// <param name="profileSession">profile session to manipulate</param>
        /// <param name="val">int value of the record, use the RecordValue property from the SmartCardcdbprofileLogRecord class</param>        
        protected virtual void parseProfileRecord(TherapySession profileSession, uint val, UniqueSettingsEventLogic settingsLogic)
        {            
            // Transition records are tested before settings records, so a value matching both is
            // treated only as a transition. Anything else is a data record.
            if (transitionRecord(val))
            {
                parseTransitionChange(profileSession, val, settingsLogic);
            }
            else if (settingsChangeRecord(val))
            {
                parseSettingsChange(profileSession, val, settingsLogic);
            }
            else
            {
                // A data record packs pressure, leak, event and snore into one word, each
                // extracted as (val >> shift) & mask. For example, shift 4 and mask 0xF on 0x1234
                // give 3. Each parser receives the previous one's flag, so it knows whether the
                // record's relative time was already updated.
                bool updatedRelTime = parsePressure(false, profileSession, ((val >> PressureShift) & PressureMask));
                updatedRelTime = parseLeak(updatedRelTime, profileSession, ((val >> LeakShift) & LeakMask));
                updatedRelTime = parseEvent(updatedRelTime, profileSession, ((val >> EventShift) & EventMask), ((val >> SnoreShift) & SnoreMask));
            }//not a settings change
        }

        /// <summary>
        /// This method is used to create therapy device session objects from the raw sessions based on
        /// parsing the trend data of the raw sessions.
        /// </summary>
        /// <param name="rawSessions">raw sessions</param>
        /// <param name="dataType">interaction type to set the therapy sessions object</param>
        /// <returns>therapy device session objects</returns>
        public virtual TherapySessions CreateTrend(RawSessions rawSessions, InteractionTypes dataType)
        {
            TherapySessions tSessions = new TherapySessions(dataType);
            
            TherapySession tSession = null;
            foreach (RawSession rawSession in rawSessions)
            {
                try
                {
                    tSession = CreateTrendSession(rawSession);
                    if (tSession != null)
                    {
                        // Trend sessions get their duration here, while profile sessions set it
                        // inside CreateProfileSession.
                        tSession.Duration = tSession.LastEventRelativeTime;
                        tSessions.Add(tSession);
                    }
                }
                catch (TherapyDataContainers.Exception.InvalidSmartcardFormatException tdcEx)
                {
                    Log.LogError("Unable to parse trend session.  Session discarded.", tdcEx, tdcEx.GetType());
                }
            }
            return tSessions;
        }

        /// <summary>
        /// This method creates therapy device session object off of a raw session.
        /// </summary>
        /// <param name="rawSession">raw session</param>
        /// <returns>therapy device session object</returns>
        protected virtual TherapySession CreateTrendSession(RawSession rawSession)
        {
            TherapySession profileSession = null;

            if (rawSession.IsEmpty)
            {
                throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB: Trend Log Empty");
            }

            // Determine the start time of this record
            try
            {
                System.DateTime tempTime = Conversions.CtimeStructureToDateTime(rawSession.TimeStamp);
                profileSession = new TherapySession(tempTime);
                profileSession.DataSource = ParsingDeviceDataSource;
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", aore);
            }

            // Loop through all of the trend data records.
            int logRecordLoopIndex = 0;
            byte val;
            byte tsCode = TrendSummaryCode;
            sectionBeingParsed = ParseSection.trend;
            // Usage records start at even indexes, two bytes apart. If no summary code appears
            // before the data runs out, the session is returned without a summary.
            for (; rawSession.getByte(logRecordLoopIndex, out val); logRecordLoopIndex += 2)
            {
                // A trend summary value marks the end of the trend log record
                if (val == tsCode)
                {
                    // The index is moved past the code byte before the summary is parsed.
                    parseTrendSummary(rawSession, ++logRecordLoopIndex, profileSession);
                    break;
                }
                // Any other record is a standard trend log data record
                else
                {
                    parseUsageRecord(rawSession, logRecordLoopIndex, profileSession);
                }
            }

            sectionBeingParsed = ParseSection.NA;
            return profileSession;
        }

        /// <summary>
        /// Since OSCAR doesn't record a histogram for the 'current' day, we need to
        /// 'steal' the histogram data from the trend session that is associated with this
        /// current day, if it exists.  Parse each of the histogram records and then
        /// simply add them to the OSCAR profile session(s) that are associated to the same
        /// date.  Remove the histogram records once they are merged.
        /// </summary>
        /// <param name="profileSessions">OSCAR profile session</param>
        /// <param name="histograms">List of histograms from the trend data</param>
        public virtual void MergeHistograms(ref TherapySessions profileSessions, System.Collections.ArrayList histograms)
        {
            // A histogram is matched to a session by equal start time, and only the first match is
            // added to each session. Matched histograms are removed, so each is used at most once;
            // unmatched ones stay in the list for the caller. The ref is replaced with a new
            // collection holding the same sessions in the same order.
            TherapySessions newProfileSessions = new TherapySessions(profileSessions.InteractionType);

            PressureHistogram hd;
            int j;
            foreach (TherapySession tSession in profileSessions)
            {
                for (j = 0; j < histograms.Count; j++)
                {
                    hd = histograms[j] as PressureHistogram;

                    if (tSession.SessionStartTime == hd.HistogramStartTime)
                    {
                        tSession.AddStatistics(hd);
                        // The loop breaks right after the removal, so the shifted indexes are
                        // never visited.
                        histograms.RemoveAt(j);                        
                        break;
                    }
                }// for j
                newProfileSessions.Add(tSession);
            }// foreach(session)

            profileSessions = newProfileSessions;
        }

        /// <summary>
        /// With a single byte summed, the expected checksum equals the version byte; version 3
        /// needs a following byte of 3. The checksum is tested before the version, so a bad
        /// checksum is reported even if the version also differs.
        /// </summary>
        public virtual void createDDCB(DetailDataBlock ddcb, byte[] data, int DDCBlockStart)
        {
            byte checksum = 0;

            for (int byteLoop = DDCBlockStart; byteLoop < (DDCBlockStart + 1); byteLoop++)
            {
                checksum += data[byteLoop];
            }

            if (checksum != data[DDCBlockStart + 1])
            {
                throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB - Checksum error in CDB " + this.cdbVersion.ToString());
            }
            else if (data[DDCBlockStart] != ddcb.Version)
            {
                throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB - Unsupported DDCB version in CDB " + this.cdbVersion.ToString());
            }
        }

        /// <summary>
        /// A control block is a valid flag, a two-byte big-endian begin address, a two-byte item
        /// count, and then the checksum at bccPos, which is the 8-bit sum of the bytes before it.
        /// Bytes 0x01 and 0x2C read as 300. A backup copy six bytes later is used only when the
        /// primary fails its checksum or its flag is not 1. If both copies fail, the method throws.
        /// </summary>
        protected virtual void getHistogramControlBlock(HistogramControlBlock histoCCB, byte[] data, int validFlagPos, int bccPos)
        {
            byte checksum = 0;

            for (int byteLoop = validFlagPos; byteLoop < bccPos; byteLoop++)
            {
                checksum += data[byteLoop];
            }

            if (checksum == data[bccPos] && data[validFlagPos] == 1)
            {
                histoCCB.Valid = (data[validFlagPos] == 1);
                histoCCB.BeginData = ((uint)data[validFlagPos + 1] << 8) + data[validFlagPos + 2];
                histoCCB.NumberItems = ((uint)data[validFlagPos + 3] << 8) + data[validFlagPos + 4];
            }
            else
            {
                checksum = 0;
                // The backup copy starts six bytes after the primary.
                validFlagPos += 6;
                bccPos += 6;

                for (int byteLoop = validFlagPos; byteLoop < bccPos; byteLoop++)
                {
                    checksum += data[byteLoop];
                }

                if (checksum == data[bccPos] && data[validFlagPos] == 1)
                {
                    histoCCB.Valid = (data[validFlagPos] == 1);
                    histoCCB.BeginData = ((uint)data[validFlagPos + 1] << 8) + data[validFlagPos + 2];
                    histoCCB.NumberItems = ((uint)data[validFlagPos + 3] << 8) + data[validFlagPos + 4];
                }
                else
                {
                    throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB - Checksum error in CDB " + this.cdbVersion.ToString());
                }
            }
        }

        /// <summary>
        /// This uses the same primary and backup layout as the histogram control block, except that
        /// the second two-byte field is the end of the data rather than an item count.
        /// </summary>
        protected virtual void getSubControlBlock(SubControlBlock subCCB, byte[] data, int validFlagPos, int bccPos)
        {
            byte checksum = 0;

            for (int byteLoop = validFlagPos; byteLoop < bccPos; byteLoop++)
            {
                checksum += data[byteLoop];
            }

            if (checksum == data[bccPos] && data[validFlagPos] == 1)
            {
                subCCB.Valid = (data[validFlagPos] == 1);
                subCCB.BeginData = ((uint)data[validFlagPos + 1] << 8) + data[validFlagPos + 2];
                subCCB.EndData = ((uint)data[validFlagPos + 3] << 8) + data[validFlagPos + 4];
            }
            else
            {
                checksum = 0;
                validFlagPos += 6;
                bccPos += 6;

                for (int byteLoop = validFlagPos; byteLoop < bccPos; byteLoop++)
                {
                    checksum += data[byteLoop];
                }

                if (checksum == data[bccPos] && data[validFlagPos] == 1)
                {
                    subCCB.Valid = (data[validFlagPos] == 1);
                    subCCB.BeginData = ((uint)data[validFlagPos + 1] << 8) + data[validFlagPos + 2];
                    subCCB.EndData = ((uint)data[validFlagPos + 3] << 8) + data[validFlagPos + 4];
                }
                else
                {
                    throw new TherapyDataContainers.Exception.InvalidSmartcardFormatException("CDB - Checksum error in CDB " + this.cdbVersion.ToString());
                }
            }
        }

    }
}
