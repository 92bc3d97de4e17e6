namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardCDBlocks.SimpleCompliance
{
   using System;
   using CalveLin.TherapyDataContainers;
   using CalveLin.TherapyDataContainers.Base;
   using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
   using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
   using CalveLin.TherapyDataContainers.Exception;
   using CalveLin.TherapyDataContainers.PTD;
   using CalveLin.TherapyDataContainers.PTD.Events;

   /// <summary>
   /// The instance holds only the CDB version, and the static helpers keep no state. One factory
   /// can therefore run Create any number of times for that version, each call building new
   /// sessions.
   /// </summary>
   public class SimpleComplianceEventCDBFactory
   {
      #region Protected Variables
      /// <summary>
      /// The version of the CDB to be used in this parsing instance
      /// </summary>
      protected uint cdbVersion;
      #endregion Protected Variables

      #region Constructors
      /// <summary>
      /// Initializes a new instance of the <see cref="SimpleComplianceEventCDBFactory"/> class.
      /// Purpose of the constructor is to allow FactoryCDBObject to call the Create method and throw away the object on parse fail
      /// </summary>
      /// <param name="CDBVersion">The Version of the CDB the data is being parsed from</param>
      public SimpleComplianceEventCDBFactory(uint CDBVersion)
      {
         // The version is read only by ParsingDeviceDataSource. It does not change how bytes are
         // laid out or scaled.
         this.cdbVersion = CDBVersion;
      }
      #endregion Constructors

      #region Public Member Functions
      /// <summary>
      /// Method to create a TherapySessions containing Session(s) from the data in the
      /// specified raw sessions object.
      /// </summary>
      /// <param name="rawComplianceEventSessions">Raw session(s) to create TherapySessions with</param>
      /// <returns>TherapySession containing Session(s) from the data in the specified raw sessions object</returns>
      public TherapySessions Create(RawSessions rawComplianceEventSessions)
      {
         // All sessions built by this factory share the SmartCard interaction type, whatever
         // DataSource each one gets.
         TherapySessions tempSessions = new TherapySessions(InteractionTypes.SmartCard);
         TherapySession tempSession = null;

         // A null (split-night) session is skipped. An exception from any one session leaves this
         // loop, so Create returns nothing for the whole set rather than the sessions parsed so
         // far. With no raw sessions the result is an empty SmartCard TherapySessions.
         foreach (RawSession rawComplianceEventSession in rawComplianceEventSessions)
         {
            tempSession = this.CreateComplianceEventLog(rawComplianceEventSession);

            if (tempSession != null)
            {
               tempSessions.Add(tempSession);
            }
         }

         return tempSessions;
      }
      #endregion Public Member Functions

      #region Private properties
      /// <summary>
      /// Gets the enumerated data source
      /// </summary>
      /// <returns>DataSource value, NotSet if not handled</returns>
      private DeviceDataSource ParsingDeviceDataSource
      {
         get   
         {
            DeviceDataSource dataSource = DeviceDataSource.NotSet;
            // CardDataBlockVersion values are compared as uint constants. The SmartAutoCPAP
            // version and any unlisted version leave NotSet, and that value is still stored on
            // every session.
            switch (cdbVersion)
            {
               case CardDataBlockVersion.SimpleCompliance:
               case CardDataBlockVersion.SimpleComplianceVpap:
               case CardDataBlockVersion.SimpleComplianceBiLevel:
                  dataSource = DeviceDataSource.SmartCard;
                  break;

               case CardDataBlockVersion.SimpleComplianceAutoSV:
                   dataSource = DeviceDataSource.Modem;
                   break;

               case CardDataBlockVersion.SmartAutoCPAP:
               default:
                  
                  break;
            }

            return dataSource;
         }
      }
      #endregion Private properties

      #region ParsingFunctions
      /// <summary>
      /// This function uses the Raw Compliance Event session to create session(s) and attach them under the
      /// TherapySession
      /// </summary>
      /// <param name="rawComplianceEventSession">Compliance Event session</param>
      /// <returns>TherapySession</returns>
      private TherapySession CreateComplianceEventLog(RawSession rawComplianceEventSession)
      {
         TherapySession simpleComplianceSession = null;
         // An empty session throws instead of being skipped like split night, so it fails the
         // whole Create call.
         if (rawComplianceEventSession.IsEmpty == true)
         {
            // compliance event sessions should always have data, I believe a state would always be written  
            // so this event type should never be empty
            throw new InvalidSmartcardFormatException("CDB: Compliance Event Empty");
         }
         else
         {
            TherapyModes parsedTherapyMode;
            SimpleComplianceType parsedComplianceType;

            // --------------------------First Octet of Compliance Event is Therapy Mode type code ----------
            // check therapy mode
            byte val = rawComplianceEventSession[(int)ComplianceEventLogLayout.ComplianceEventType];
            // A type byte outside 0x01 to 0x0B throws. This is checked before the time stamp,
            // start condition or anything else is read.
            if (!CheckComplianceType(out parsedTherapyMode, out parsedComplianceType, val))
            {
               // BAD session content - this session should be discarded. Do checks on all the content first. 
               // If the session type is bad, then the initial condition, end of compliance event and all the rest of content is bad, too.
               // Assumptions are wrong, therefore there is no way to continue to decipher this data. Discard it.
               throw new InvalidSmartcardFormatException("CDB : Invalid session event type in CDB parsing");
            }
            else
            {
               // Only type byte 0x04 (SplitNight) gives Unknown. Returning null lets Create skip
               // the session, and its time stamp, start condition and events are never read.
               if (TherapyModes.Unknown == parsedTherapyMode)
               {
                  // intentionally return without exception
                  // since we intentionally won't be parsing SplitNight types, and thus must continue with no data
                  return null;
               }
               else
               {
                  // ----------------------------- Sess. Start Date and Sess. Start Time (4 octets)
                   DateTime sessionStartDateTime;
                  try
                  {
                     // Only ArgumentOutOfRangeException is translated; other exceptions from the
                     // conversion leave as they are. DataSource comes from the CDB version, not
                     // from the session bytes.
                     sessionStartDateTime = Encore.Utilities.Conversions.CtimeStructureToDateTime(rawComplianceEventSession.TimeStamp);
                     simpleComplianceSession = new TherapySession(sessionStartDateTime);
                     simpleComplianceSession.DataSource = this.ParsingDeviceDataSource;
                  }
                  catch (ArgumentOutOfRangeException argumentEx)
                  {
                     // Catches invalid Calander datetime.
                     // Discard the whole session and call it a day.
                     // Incoming session is bunk.
                     throw new InvalidSmartcardFormatException("CDB : Invalid date/time in CDB parsing", argumentEx);
                  }

                  // The mode set here can be replaced after event parsing when the start code is a
                  // BiFlex one.
                  simpleComplianceSession.TherapyMode = parsedTherapyMode;

                  // ---------------------- Event Start Condition (1 octet): Column 2.1
                  byte valStart = rawComplianceEventSession[(int)ComplianceEventLogLayout.EventStartCondition];
                  SessionStartConditions parsedStartCondition;
                  // Start codes outside 0x01 to 0x0A throw before any initial condition is read.
                  if (!CheckStartCond(out parsedStartCondition, valStart))
                  {
                     // BAD session content - this session should be discarded. Do checks on all the content first. 
                     // If the session type is bad, then the initial condition, end of compliance event and all the rest of content is bad, too.
                     // Assumptions are wrong, therefore there is no way to continue to decipher this data. Discard it.
                     throw new InvalidSmartcardFormatException("CDB : Invalid session start condition in CDB parsing");
                  }
                  else
                  {
                     simpleComplianceSession.StartCondition = parsedStartCondition;
                  }

                  int eventPosition = 0x02;

                  // get and check the initial conditions
                  try
                  {
                     // Initial setting events are added first, then DeviceOn and SessionStart, all
                     // at offset 0, before any event from the byte stream.
                     getInitialConditions(rawComplianceEventSession, parsedComplianceType, simpleComplianceSession, out eventPosition);

                     // state "Always Go" First
                     simpleComplianceSession.AddEvent(new StateChangeEvent(StateChangeEventType.DeviceOn, TimeSpan.FromSeconds(0)));

                     // state "Always Go" Second
                     simpleComplianceSession.AddEvent(new StateChangeEvent(StateChangeEventType.SessionStart, TimeSpan.FromSeconds(0)));

                     // ----------------------Parse each event: Records event type, time (minutes), + additional bytes for each event type (in 3 functions, one for each event type)
                     parseSessionEvents(parsedComplianceType, simpleComplianceSession, rawComplianceEventSession, eventPosition);
                  }
                  catch (Exception ex)
                  {
                     // Every failure in initial conditions and event parsing is rethrown as this
                     // one exception type with the original message appended. This includes
                     // type/event mismatches, bad stop codes and reads beyond the data.
                     throw new InvalidSmartcardFormatException("CDB - problem parsing " + ex.Message);
                  }

                  // BiFlex start conditions mark the session as BiFlex therapy
                  switch (valStart)
                  {
                     // These are the BiFlex start codes as mapped in CheckStartCond: 0x05, 0x06,
                     // 0x07, 0x08 and 0x0A. This runs only after all events parsed and overrides
                     // the mode from the type byte for any compliance type. 0x09 leaves the mode
                     // as parsed. StartCondition keeps its BiFlex value either way.
                     case 0x06:
                     case 0x0A:
                     case 0x07:
                     case 0x08:
                     case 0x05:
                        simpleComplianceSession.TherapyMode = TherapyModes.BiFlex;
                        break;
                  }
               }

            }
         }

         return simpleComplianceSession;
      }

      /// <summary>
      /// Check Compliance Type
      /// </summary>
      /// <param name="therapyMode">Therapy mode</param>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="rawEventType">Raw event type</param>
      /// <returns>True or False</returns>
      private static bool CheckComplianceType(out TherapyModes therapyMode, out SimpleComplianceType simpleComplianceType, byte rawEventType)
      {
         // Returns false only for bytes outside 0x01 to 0x0B, with NotSet and Invalid as outputs.
         // 0x04 returns true with Unknown, which the caller treats as skip. Several bytes share a
         // TherapyModes value, but the SimpleComplianceType output decides byte layout and
         // pressure scale.
         bool result = true;
         switch (rawEventType)
         {
            case 0x01:
               therapyMode = TherapyModes.CPAP;
               simpleComplianceType = SimpleComplianceType.CPAP;
               break;
            case 0x02:
               therapyMode = TherapyModes.AutoCPAP;
               simpleComplianceType = SimpleComplianceType.SmartAutoCPAP;
               break;
            case 0x03:
               therapyMode = TherapyModes.BiLevel;
               simpleComplianceType = SimpleComplianceType.BiLevel;
               break;
            case 0x04:
               therapyMode = TherapyModes.Unknown; // split night sessions are not parsed
               simpleComplianceType = SimpleComplianceType.SplitNight;
               break;
            case 0x05:
               therapyMode = TherapyModes.CPAP;
               simpleComplianceType = SimpleComplianceType.HalfcmCPAP;
               break;
            case 0x06:
               therapyMode = TherapyModes.CPAP;
               simpleComplianceType = SimpleComplianceType.TenthcmCPAP;
               break;
            case 0x07:
               therapyMode = TherapyModes.CPAPCFLEX;
               simpleComplianceType = SimpleComplianceType.TenthcmCFLEX;
               break;
            case 0x08:
               therapyMode = TherapyModes.CPAP;
               simpleComplianceType = SimpleComplianceType.MicroCPAP;
               break;
            case 0x09:
               therapyMode = TherapyModes.CPAPCFLEX;
               simpleComplianceType = SimpleComplianceType.MicroCFLEX;
               break;
            case 0x0a:
               therapyMode = TherapyModes.BiLevel;
               simpleComplianceType = SimpleComplianceType.MicroBiPaP;
               break;
            case 0x0b:
               therapyMode = TherapyModes.BiFlex;
               simpleComplianceType = SimpleComplianceType.MicroBiFlex;
               break;
            default:
               therapyMode = TherapyModes.NotSet;
               simpleComplianceType = SimpleComplianceType.Invalid;
               result = false;
               break;
         }

          return result;
      }

      /// <summary>
      /// Check Start Condition
      /// </summary>
      /// <param name="startCond">startCondition</param>
      /// <param name="rawStartCond">rawStartCond</param>
      /// <returns>True or false</returns>
      private static bool CheckStartCond(out SessionStartConditions startCond, byte rawStartCond)
      {
          // Each plain start condition has a BiFlex twin: 0x01/0x05, 0x02/0x06, 0x03/0x07,
          // 0x04/0x08 and 0x09/0x0A. Any other byte, including 0x00, returns false.
          bool result = true;
         switch (rawStartCond)
         {
            case 0x03:
               startCond = SessionStartConditions.AutoOn;
               break;
            case 0x07:
               startCond = SessionStartConditions.AutoOnBiFlex;
               break;
            case 0x01:
               startCond = SessionStartConditions.ManualButtonPress;
               break;
            case 0x05:
               startCond = SessionStartConditions.ManualButtonPressBiFlex;
               break;
            case 0x04:
               startCond = SessionStartConditions.ModeChange;
               break;
            case 0x08:
               startCond = SessionStartConditions.ModeChangeBiFlex;
               break;
            case 0x02:
               startCond = SessionStartConditions.SerialCommand;
               break;
            case 0x06:
               startCond = SessionStartConditions.SerialCommandBiFlex;
               break;
            case 0x09:
               startCond = SessionStartConditions.TherapyRestored;
               break;
            case 0x0a:
               startCond = SessionStartConditions.TherapyRestoredBiFlex;
               break;
            default:
               startCond = SessionStartConditions.Unknown;
               result = false;
               break;
         }

          return result;
      }

      /// <summary>
      /// Check Stop Condition
      /// </summary>
      /// <param name="stopCond">stopCond</param>
      /// <param name="rawStopCond">rawStopCond</param>
      /// <returns>True or false</returns>
      private static bool CheckStopCond(out SessionStopConditions stopCond, byte rawStopCond)
      {
          // Valid stop codes are 0x01 to 0x07 plus 0x80 and 0x81. Everything between, 0x7F
          // included, returns false.
          bool result = true;
         switch (rawStopCond)
         {
            case 0x07:
               stopCond = SessionStopConditions.AbnormalSessionEnd;
               break;
            case 0x03:
               stopCond = SessionStopConditions.AutoOff;
               break;
            case 0x05:
               stopCond = SessionStopConditions.ErrorState;
               break;
            case 0x06:
               stopCond = SessionStopConditions.LineLoss;
               break;
            case 0x01:
               stopCond = SessionStopConditions.ManualButtonPress;
               break;
            case 0x80:
               stopCond = SessionStopConditions.ModeChange;
               break;
            case 0x04:
               stopCond = SessionStopConditions.SafetyStop;
               break;
            case 0x02:
               stopCond = SessionStopConditions.SerialCommand;
               break;
            case 0x81:
               stopCond = SessionStopConditions.TherapyStopped;
               break; 
            default:
               stopCond = SessionStopConditions.Unknown;
               result = false;
               break;
         }
          
          return result;
      }

      /// <summary>
      /// Gets the initial condiitons.
      /// </summary>
      /// <param name="rawComplianceEventSession">The raw compliance event session.</param>
      /// <param name="simpleComplianceType">SimpleComplianceType</param>
      /// <param name="simpleComplianceSession">Simplecompliancesession</param>
      /// <param name="eventPosition">EventPosition</param>
      private static void getInitialConditions(RawSession rawComplianceEventSession, SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, out int eventPosition)
      {
         // Index 2 is ComplianceEventLogLayout.InitialConditions, right after the type byte (0)
         // and the start-condition byte (1). The bytes used depend on the type. CPAP, HalfcmCPAP,
         // TenthcmCPAP and TenthcmCFLEX use one. The BiLevel group (IPAP then EPAP), SmartAutoCPAP
         // (min then max) and MicroCPAP (pressure then humidity) use two. MicroCFLEX uses three
         // (pressure, flex, humidity). The out value is where event parsing starts, so a wrong
         // count shifts every event.
         eventPosition = 0x02;//eventPosition: starts the position index just after: Column 2.2: # initial readings

         switch (simpleComplianceType)
         {
            case SimpleComplianceType.CPAP:
            case SimpleComplianceType.HalfcmCPAP:
            case SimpleComplianceType.TenthcmCPAP:
            case SimpleComplianceType.TenthcmCFLEX:
               SettingsChangeEvent initialPressureCPAPChange = new SettingsChangeEvent(
                   SettingsChangeEventType.CP, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               // The prescribed event copies Setting from the settings event, so both carry the
               // same scaled pressure. The other prescribed events below follow the same pattern.
               simpleComplianceSession.AddEvent(initialPressureCPAPChange);

               // explicitly set prescription pressure
               PressureChangeEvent initialPrescriptionPressureCPAPChange = new PressureChangeEvent(PressureChangeEventType.PrescribedCPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), initialPressureCPAPChange.Setting);
               simpleComplianceSession.AddEvent(initialPrescriptionPressureCPAPChange);

               break;
            case SimpleComplianceType.BiLevel:
            case SimpleComplianceType.MicroBiPaP:
            case SimpleComplianceType.MicroBiFlex:
               // The IPAP byte comes before the EPAP byte; swapping the two reads exchanges the
               // pressures.
               SettingsChangeEvent initialIPAPPressureBPChange = new SettingsChangeEvent(
                   SettingsChangeEventType.IPAP, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               simpleComplianceSession.AddEvent(initialIPAPPressureBPChange);

               PressureChangeEvent initialPrescriptionIPAPChange = new PressureChangeEvent(PressureChangeEventType.PrescribedIPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), initialIPAPPressureBPChange.Setting);
               simpleComplianceSession.AddEvent(initialPrescriptionIPAPChange);

               SettingsChangeEvent initialEPAPPressureBPChange = new SettingsChangeEvent(
                   SettingsChangeEventType.EPAP, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               simpleComplianceSession.AddEvent(initialEPAPPressureBPChange);

               PressureChangeEvent initialPrescriptionEPAPChange = new PressureChangeEvent(PressureChangeEventType.PrescribedEPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), initialEPAPPressureBPChange.Setting);
               simpleComplianceSession.AddEvent(initialPrescriptionEPAPChange);
               break;
            case SimpleComplianceType.SmartAutoCPAP: // NOTE: SmartStart and Smart Stop are not stored in this event type but kept in therapy settings container
               SettingsChangeEvent initialMINSmartAutoPressureFlowChange = new SettingsChangeEvent(
                   SettingsChangeEventType.AutoCPAPMin, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               simpleComplianceSession.AddEvent(initialMINSmartAutoPressureFlowChange);

               SettingsChangeEvent initialMAXSmartAutoPressureFlowChange = new SettingsChangeEvent(
                   SettingsChangeEventType.AutoCPAPMax, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               simpleComplianceSession.AddEvent(initialMAXSmartAutoPressureFlowChange);

               // For SmartAutoCPAP the prescribed CPAP pressure is the minimum, not the maximum.
               PressureChangeEvent initialPrescriptionMinSmartCPAPChange = new PressureChangeEvent(PressureChangeEventType.PrescribedCPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), initialMINSmartAutoPressureFlowChange.Setting);
               simpleComplianceSession.AddEvent(initialPrescriptionMinSmartCPAPChange);

               break;
            case SimpleComplianceType.MicroCPAP:
            {
               SettingsChangeEvent initialPressureMicroCPAPChange = new SettingsChangeEvent(
                   SettingsChangeEventType.CP, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               simpleComplianceSession.AddEvent(initialPressureMicroCPAPChange);

               // explicitly set prescription pressure
               PressureChangeEvent initialPrescriptionPressureMicroCPAPChange = new PressureChangeEvent(PressureChangeEventType.PrescribedCPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), initialPressureMicroCPAPChange.Setting);
               simpleComplianceSession.AddEvent(initialPrescriptionPressureMicroCPAPChange);

               // The humidity byte is stored raw, not scaled by getPressureVal.
               SettingsChangeEvent initialHumidifierSettingMicroChange = new SettingsChangeEvent(
                   SettingsChangeEventType.Humidity, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), 
                   rawComplianceEventSession[eventPosition++]);
               simpleComplianceSession.AddEvent(initialHumidifierSettingMicroChange);
            }
               break;
            case SimpleComplianceType.MicroCFLEX:
            {
               SettingsChangeEvent initialPressureMicroCPAPChange = new SettingsChangeEvent(
                   SettingsChangeEventType.CP,
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0),
                   getPressureVal(simpleComplianceType, rawComplianceEventSession[eventPosition++]));
               simpleComplianceSession.AddEvent(initialPressureMicroCPAPChange);

               // explicitly set prescription pressure
               PressureChangeEvent initialPrescriptionPressureMicroCPAPChange = new PressureChangeEvent(PressureChangeEventType.PrescribedCPAP,
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0), initialPressureMicroCPAPChange.Setting);
               simpleComplianceSession.AddEvent(initialPrescriptionPressureMicroCPAPChange);

               // For MicroCFLEX the flex byte sits between the pressure and humidity bytes.
               SettingsChangeEvent initialFlexComfortSettingMicroChange = new SettingsChangeEvent(
                   SettingsChangeEventType.FlexComfort,
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0),
                   rawComplianceEventSession[eventPosition++]);
               simpleComplianceSession.AddEvent(initialFlexComfortSettingMicroChange);

               SettingsChangeEvent initialHumidifierSettingMicroChange = new SettingsChangeEvent(
                   SettingsChangeEventType.Humidity,
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, 0),
                   rawComplianceEventSession[eventPosition++]);
               simpleComplianceSession.AddEvent(initialHumidifierSettingMicroChange);
            }
            break;
            // Covers SplitNight and Invalid, which the earlier checks keep out. No bytes are used,
            // so events would start at index 2.
            default:
               break;
         }
      }

      /// <summary>
      /// Parses the session events.
      /// </summary>
      /// <param name="simpleComplianceType">SimpleComplianceType</param>
      /// <param name="simpleComplianceSession">Simplecompliancesession</param>
      /// <param name="rawComplianceEventSession">rawComplianceEventSession</param>
      /// <param name="startIndex">startIndex</param>
      private static void parseSessionEvents(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, int startIndex)
      {
         // ------------------------Parse each event: Records event type, time (minutes), + additional bytes for each event type
         byte val;
         int index = startIndex;
         bool endEvent = false;
         // The loop ends only when a 0x7F byte is read in the event-code position, so every
         // session must hold that marker after its events. Any exception raised while reading the
         // session bytes here reaches the catch in CreateComplianceEventLog and becomes an
         // InvalidSmartcardFormatException.
         do
         {
            val = rawComplianceEventSession[index];
            // 0x7F is handled before the switch because it is followed by a stop condition and two
            // duration bytes rather than an event payload.
            if (val == 0x7F)
            {
               // End of Events Marker (2 octets). Column 17.1-17.4
               endEvent = true;

               // Get stop condition (based mneumonic) and session duration
               byte valStop = rawComplianceEventSession[++index];

               SessionStopConditions sessioStopCond;
               // A stop code outside the mapped set throws, so the duration is never read.
               if (!CheckStopCond(out sessioStopCond, valStop))
               {
                  // Assumptions are wrong, therefore there is no way to continue to decipher this data. Discard it.
                  throw new InvalidSmartcardFormatException("CDB : Invalid session stop condition in CDB parsing");
               }
               else
               {
                  simpleComplianceSession.StopCondition = sessioStopCond;
               }

               // This counts # minutes of therapy duration not clock time
               uint durationMinutes = ((uint)(rawComplianceEventSession[++index]) << 8) + rawComplianceEventSession[index + 1];
               // The duration is two bytes after the stop condition, high byte first. For example
               // 0x01, 0x2C gives 256 + 44 = 300 minutes, which TimeSpan normalizes to 5 hours.
               // The maximum, 65535, fits in int. index is not moved past these bytes because the
               // loop ends here.
               simpleComplianceSession.Duration = new TimeSpan(0, (int)durationMinutes, 0);
            }
            else
            {
               // Each handler receives index on the event-code byte and must move it past the
               // whole event, code included. Value events take three bytes (code, value, minutes),
               // ramp events two (code, minutes), and the rollover marker one. A wrong width makes
               // the next value or minutes byte be read as an event code.
               switch (val)
               {
                  case 0x01:
                     parseCPAPpressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x02:
                     parseAirwayInstability(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x03:
                     parseRampStart(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x04:
                     parseRampComplete(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x05:
                     parseMinSmartAutoPressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x06:
                     parseMaxSmartAutoPressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x07:
                     parseSmartAutoPressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x0A:
                     parseIPAPpressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x0B:
                     parseEPAPpressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x0C:
                     parseFlexComfortSettingChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x0D:
                     parseHumidifierSettingChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
                     break;

                  case 0x7E:
                     parseTimeRollover(simpleComplianceSession, ref index);
                     break;

                  default:

                     // Codes 0x08, 0x09 and every code not listed reject the session.
                     throw new InvalidSmartcardFormatException("CDB: Invalid Event Type");
               }                  

            }
         }
         while (endEvent == false);
      }
      #endregion ParsingFunctions

      #region Internal Enumerations
      /// <summary>
      /// Identifies the layout of the TherapySession
      /// </summary>
      public enum ComplianceEventLogLayout
      {
         /// <summary>Therapy Mode: 1 byte</summary>
         ComplianceEventType = 0,

         /// <summary>Event Start Condition byte</summary>
         EventStartCondition,

         /// <summary>Inital Conditions of the session (i.e.: CPAP type machine = pressure CPAP, etc.)</summary>
         InitialConditions
      }

      /// <summary>
      /// Enumerated possible start conditions
      /// </summary>
      public enum EventStartConditions : byte
      {
         /// <summary>User manually pressing button to turn on therapy, or from Off to LOW</summary>
         ManualButtonPress = 0x01,

         /// <summary>User command from Remote Serial Interface to turn therapy on</summary>
         SerialCommand = 0x02,

         /// <summary>Auto-on Therapy function</summary>
         AutoOn = 0x03,

         /// <summary>Change therapy mode, CPAP to Bilevel, or other way</summary>
         ModeChange = 0x04,

         /// <summary>User manually pressing button to turn on therapy, or from Off to LOW BiFlex</summary>
         ManualButtonPressBiFlex = 0x05,

         /// <summary>User command from Remote Serial Interface to turn therapy on BiFlex</summary>
         SerialCommandBiFlex = 0x06,

         /// <summary>Auto-on Therapy function BiFlex</summary>
         AutoOnBiFlex = 0x07,

         /// <summary>Change therapy mode CPAP to Bilevel or other way BiFlex</summary>
         ModeChangeBiFlex = 0x08,

         /// <summary>Therapy restored</summary>
         TherapyRestored = 0x09,

         /// <summary>Therapy restored BiFlex</summary>
         TherapyRestoredBiFlex = 0x0A,

         /// <summary>Invalid event type</summary>
         Invalid = 0xff
      }

      /// <summary>
      /// Enumerated possible stop conditions
      /// </summary>
      public enum EventStopConditions : byte
      {
         /// <summary>User manually pressing button to turn off therapy, or from LOW to OFF</summary>
         ManualButtonPress = 0x01,

         /// <summary>User command from Remote Serial Interface to turn therapy off</summary>
         SerialCommand = 0x02,

         /// <summary>Auto-off Therapy function</summary>
         AutoOff = 0x03,

         /// <summary>The machine turns off due to leakage, apnea, high pressure or possible cardiac arrhythmia</summary>
         SafetyStop = 0x04,

         /// <summary>Software error</summary>
         ErrorState = 0x05,

         /// <summary>No PCO, machine cannot detect incoming power</summary>
         LineLoss = 0x06,

         /// <summary>Session ended in an abnormal way: swtich mode from non-auto to auto some time during therapy, etc.</summary>
         AbnormalSessionEnd = 0x07,

         /// <summary>Change therapy mode CPAP to Bilevel, or other way</summary>
         ModeChange = 0x80,

         /// <summary>Therapy is stopped</summary>
         TherapyStopped = 0x81,

         /// <summary>Invalid event type</summary>
         Invalid = 0xff
      }

      /// <summary>
      /// Enunmerated simple compliance event layout values
      /// </summary>
      public enum NumInitialConditions
      {
         /// <summary>No initial conditions.</summary>
         zero,

         /// <summary>One initial condition.</summary>
         one,

         /// <summary>Two initial conditions.</summary>
         two,

         /// <summary>Three initial conditions.</summary>
         three
      }

      /// <summary>
      /// List of possible Simple Compliance Events
      /// </summary>
      public enum SimpleComplianceEvents : byte
      {
         /// <summary>CPAP Pressure change</summary>
         CPAPpressureChange = 0x01,

         /// <summary>Airway Instability Onset: sudden pressure swing, etc.</summary>
         AirwayInstability = 0x02,

         /// <summary>Settling Ramp Sequence started</summary>
         RampStart = 0x03,

         /// <summary>Ramp Sequenceinished, the machine is in CPAP therapy mode</summary>
         RampComplete = 0x04,

         /// <summary>SmartAuto CPAP Min pressure change</summary>
         MinSmartAutoPressureChange = 0x05,

         /// <summary>SmartAuto CPAP Max pressure change</summary>
         MaxSmartAutoPressureChange = 0x06,

         /// <summary>SmartAuto CPAP pressure change</summary>
         SmartAutoPressureChange = 0x07,

         /// <summary>BiLevel CPAP IPAP change event</summary>
         IPAPpressureChange = 0x0A,

         /// <summary>BiLevel CPAP EPAP change event</summary>
         EPAPpressureChange = 0x0B,

         /// <summary>BiFlex setting change event</summary>
         FlexComfortSettingChange = 0x0C,

         /// <summary>Humidifier setting change event</summary>
         HumidifierSettingChange = 0x0D,

         /// <summary>Time Rollover</summary>
         TimeRollover = 0x7E,

         /// <summary>End of Simple Compliance event list</summary>
         StopEventMarker = 0x7F,
      }

      /// <summary>
      /// List of possible Simple Compliance Therapy Session Types
      /// </summary>
      public enum SimpleComplianceType : byte
      {
         /// <summary>CPAP</summary>
         CPAP = 0x01,
         
         /// <summary>CPAP with SmartRamp Disabled</summary>
         SmartAutoCPAP = 0x02,

         /// <summary>BiLevel CPA</summary>
         BiLevel = 0x03,   
             
         /// <summary>Split Night Session</summary>
         SplitNight = 0x04,
       
         /// <summary>0.5 cmH2O pressure steps CPAP</summary>
         HalfcmCPAP = 0x05,
       
         /// <summary>.1 cmH2O pressure steps CPAP</summary>
         TenthcmCPAP = 0x06,
       
         /// <summary>.1 cmH2O pressure steps BiFLEX</summary>
         TenthcmCFLEX = 0x07,
  
         /// <summary>.1 cmH2O pressure steps Micro CPAP</summary>
         MicroCPAP = 0x08,
  
         /// <summary>.1 cmH2O pressure steps Micro BiFlex</summary>
         MicroCFLEX = 0x09,

         /// <summary>.1 cmH2O pressure steps Micro BiPAP</summary>
         MicroBiPaP = 0x0A,

         /// <summary>.1 cmH2O pressure steps Micro BiFlex</summary>
         MicroBiFlex = 0x0B,

         /// <summary>Invalid type</summary>
         Invalid = 0xff

      }
      #endregion Internal Enumerations
   
      #region ManageComplianceEvents
      /// <summary>
      /// Gets the pressure value based on manchine type.
      /// Per CDB v12 doc; pressureValue is a 1 byte value in .1cmH20, but for
      ///                      certain therapy types, it must be converted.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="pressureValue">pressureValue</param>
      /// <returns>Pressure value based on machine type</returns>
      private static float getPressureVal(SimpleComplianceType simpleComplianceType, byte pressureValue)
      {
         float returnValue = 0;
         // Scaling follows the compliance type from the type byte, not the CDB version. Byte 100
         // gives 100 for CPAP and BiLevel, 50.0 for HalfcmCPAP, and 10.0 for every 0.1 type.
         // SplitNight and Invalid fall to default and give 0. The product is computed in double
         // and narrowed to float.
         switch (simpleComplianceType)
         {            
            case SimpleComplianceType.CPAP:
            case SimpleComplianceType.BiLevel:         // for min & max range, scale is 4 - 20 in 1 cmH20
               returnValue = (float)(pressureValue * 1.0);
               break;
            // for min & max range, scale is 4 - 20 in 0.1 cmH20
            case SimpleComplianceType.SmartAutoCPAP:
               returnValue = (float)(pressureValue * .1);
               break;
            // for min & max range, scale is 4.0 - 20.0 in 0.5 cmH20
            case SimpleComplianceType.HalfcmCPAP:
               returnValue = (float)(pressureValue * .5);
               break;
            // min & max range: 4.0 - 20.0 in 0.1 cmH20 increments
            case SimpleComplianceType.TenthcmCPAP:
            case SimpleComplianceType.TenthcmCFLEX:
               returnValue = (float)(pressureValue * .1);
               break;
            case SimpleComplianceType.MicroCPAP:
            case SimpleComplianceType.MicroCFLEX:       
            case SimpleComplianceType.MicroBiPaP:
            case SimpleComplianceType.MicroBiFlex:
               returnValue = (float)(pressureValue * .1);
               break;
            default:
               break;
         }

         return returnValue;
      }

      /// <summary>
      /// Nunit Parse for CPAP pressure change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="session">Therapy session</param>
      /// <param name="rawSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseCPAPpressureChange(SimpleComplianceType simpleComplianceType, TherapySession session, RawSession rawSession, ref int index)
      {
         // These public wrappers pass straight through to the private parsers so single events can
         // be driven directly. index must point at the event-code byte and comes back advanced as
         // in normal parsing.
         parseCPAPpressureChange(simpleComplianceType, session, rawSession, ref index);
      }

      /// <summary>
      /// Parses CPAP pressure change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseCPAPpressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Code 0x01 is accepted by the CPAP-only types including MicroCPAP and MicroCFLEX.
         // BiLevel and SmartAutoCPAP sessions are rejected.
         switch (simpleComplianceType)
         {
            case SimpleComplianceType.CPAP:
            case SimpleComplianceType.HalfcmCPAP:
            case SimpleComplianceType.TenthcmCPAP:
            case SimpleComplianceType.TenthcmCFLEX:
            case SimpleComplianceType.MicroCPAP:
            case SimpleComplianceType.MicroCFLEX:
            {
               // this is handled the same between all CPAP only  machines - with Pressure setting
               byte newPressure1 = rawComplianceEventSession[index + 1];
               // The minutes byte times 60u gives seconds for CalcRelativeTime, so 0x1E (30) gives
               // 1800. The pressure is scaled by the session type: 0x64 (100) gives 100 for CPAP,
               // 50.0 for HalfcmCPAP and 10.0 for TenthcmCPAP or the Micro types.
               byte minutesAfterRecordingBegan1 = rawComplianceEventSession[index + 2];
               PressureChangeEvent newPressureChange1 = new PressureChangeEvent(PressureChangeEventType.PrescribedCPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan1 * 60u), getPressureVal(simpleComplianceType, newPressure1));
               simpleComplianceSession.AddEvent(newPressureChange1);
               index += 3;
            }
               break;
            default:
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 3;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
      }
      }

      /// <summary>
      /// Nunit Parse for airway instability event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseAirwayInstability(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseAirwayInstability(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parses airway instability event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseAirwayInstability(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         switch (simpleComplianceType)
         {
            case SimpleComplianceType.CPAP:
            case SimpleComplianceType.HalfcmCPAP:
            case SimpleComplianceType.TenthcmCPAP:
            case SimpleComplianceType.TenthcmCFLEX:
            {
               // this is handled the same between all CPAP times
               byte minutesAfterRecordingBegan2 = rawComplianceEventSession[index + 2];
               // No event is added. The byte at index+1 is stepped over, and only the minutes byte
               // at index+2 goes to AdjustLastEventTimeByMinutes. Only the four non-Micro CPAP
               // types accept this code; Micro, BiLevel and SmartAuto sessions reject the session.
               simpleComplianceSession.AdjustLastEventTimeByMinutes(minutesAfterRecordingBegan2);
               index += 3;
            }
               break;
            default:
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 3;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
      }
      }

      /// <summary>
      /// Nunit Parse for settling ramp start event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseRampStart(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseRampStart(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parse settling ramp start event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseRampStart(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Ramp start is accepted by every type except SmartAutoCPAP; SplitNight never gets here.
         // The event is two bytes with no value byte.
         switch (simpleComplianceType)
         {
            case SimpleComplianceType.CPAP:
            case SimpleComplianceType.BiLevel:
            case SimpleComplianceType.HalfcmCPAP:
            case SimpleComplianceType.TenthcmCPAP:
            case SimpleComplianceType.TenthcmCFLEX:
            case SimpleComplianceType.MicroCPAP:
            case SimpleComplianceType.MicroCFLEX:
            case SimpleComplianceType.MicroBiPaP:
            case SimpleComplianceType.MicroBiFlex:
            {
               // converted to state change when found
               byte minAfterRecording = rawComplianceEventSession[index + 1];
               // The minutes byte is the only payload, so 0x0F (15) gives 900 seconds.
               StateChangeEvent stateChange = new StateChangeEvent(StateChangeEventType.SessionRampStart, StateChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minAfterRecording * 60u));
               simpleComplianceSession.AddEvent(stateChange);

               index += 2;                                 
            }
               break;
            default:
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 2;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
      }
      }

      /// <summary>
      /// NUnit Parse for end of settling ramp event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseRampComplete(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseRampComplete(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parse to mark the end of settling ramp event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseRampComplete(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Ramp end follows the same type rule and two-byte layout as ramp start.
         switch (simpleComplianceType)
         {
            case SimpleComplianceType.CPAP:
            case SimpleComplianceType.BiLevel:
            case SimpleComplianceType.HalfcmCPAP:
            case SimpleComplianceType.TenthcmCPAP:
            case SimpleComplianceType.TenthcmCFLEX:
            case SimpleComplianceType.MicroCPAP:
            case SimpleComplianceType.MicroCFLEX:
            case SimpleComplianceType.MicroBiPaP:
            case SimpleComplianceType.MicroBiFlex:
            {
               // converted to state change at conversion to TherapySession
               byte minAfterRecording = rawComplianceEventSession[index + 1];
               StateChangeEvent stateChange = new StateChangeEvent(StateChangeEventType.SessionRampEnd, StateChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minAfterRecording * 60u));
               simpleComplianceSession.AddEvent(stateChange);

               index += 2;
            }
               break;
            default:
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 2;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
      }
      }

      /// <summary>
      /// Nunit Parse for minimum SmartCPAP state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseMinSmartAutoPressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseMinSmartAutoPressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parses minimum SmartCPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseMinSmartAutoPressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Code 0x05 is valid only for SmartAutoCPAP. The pressure uses the 0.1 scale, so 0x28
         // (40) gives 4.0.
         if (simpleComplianceType == SimpleComplianceType.SmartAutoCPAP)
          {
               // this is handled the same between SmartAuto CPAP times with min pressure setting
               byte newPressure2 = rawComplianceEventSession[index + 1];
               byte minutesAfterRecordingBegan3 = rawComplianceEventSession[index + 2];
             SettingsChangeEvent minSmartCPAPChange = new SettingsChangeEvent(SettingsChangeEventType.AutoCPAPMin, 
                     SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan3 * 60u), getPressureVal(simpleComplianceType, newPressure2));
                 simpleComplianceSession.AddEvent(minSmartCPAPChange);
                 index += 3;
          }
          else
          {
             // Parsing error - Invalid compliance event content in compliance event function
             // whole thing is deemed bogus
             index += 3;
             throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
          }
      }

      /// <summary>
      /// Nunit parse for maximum SmartCPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseMaxSmartAutoPressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseMaxSmartAutoPressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parses maximum SmartCPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseMaxSmartAutoPressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Code 0x06 follows the same rule as 0x05 but writes AutoCPAPMax.
         if (simpleComplianceType == SimpleComplianceType.SmartAutoCPAP)
         {
            // this is handled the same between SmartAuto CPAP times with max pressure setting
            byte newPressure3 = rawComplianceEventSession[index + 1];
            byte minutesAfterRecordingBegan4 = rawComplianceEventSession[index + 2];
            SettingsChangeEvent maxSmartCPAPChange = new SettingsChangeEvent(SettingsChangeEventType.AutoCPAPMax, 
                   SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan4 * 60u), getPressureVal(simpleComplianceType, newPressure3));
            simpleComplianceSession.AddEvent(maxSmartCPAPChange);
            index += 3;
         }
         else
         {
            // Parsing error - Invalid compliance event content in compliance event function
            // whole thing is deemed bogus
            index += 3;
            throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
         }
      }

      /// <summary>
      /// Nunit parse for SmartCPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseSmartAutoPressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseSmartAutoPressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parses SmartCPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseSmartAutoPressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         if (simpleComplianceType == SimpleComplianceType.SmartAutoCPAP)
          {
             // parse according to old machine CDB version 7, switched back since this was not a CDB V12 device
             // this is handled the same between SmartAuto CPAP times with pressure setting
             byte newPressure4 = rawComplianceEventSession[index + 1];
             // The SmartAuto pressure is recorded as PrescribedCPAP, the same event type CPAP
             // sessions get for code 0x01.
             byte minutesAfterRecordingBegan5 = rawComplianceEventSession[index + 2];
             PressureChangeEvent newPressureFlow = new PressureChangeEvent(PressureChangeEventType.PrescribedCPAP, 
                     PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan5 * 60u), getPressureVal(simpleComplianceType, newPressure4));
             simpleComplianceSession.AddEvent(newPressureFlow);
             index += 3;
          }
          else
          {
             // Parsing error - Invalid compliance event content in compliance event function
             // whole thing is deemed bogus
             index += 3;
             throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
          }
      }

      /// <summary>
      /// Nunit parse for IPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseIPAPpressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseIPAPpressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parsed IPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseIPAPpressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // IPAP (0x0A) is accepted for BiLevel, MicroBiPaP and MicroBiFlex. BiLevel bytes are
         // whole cmH2O, Micro bytes tenths.
         switch (simpleComplianceType)
         {
            case SimpleComplianceType.BiLevel:
            case SimpleComplianceType.MicroBiPaP:
            case SimpleComplianceType.MicroBiFlex:
            {
               // this is handled the same between all BiLevel pressure times
               byte newPressure6 = rawComplianceEventSession[index + 1];
               byte minutesAfterRecordingBegan6 = rawComplianceEventSession[index + 2];
               PressureChangeEvent newIPAPPressureChange = new PressureChangeEvent(PressureChangeEventType.PrescribedIPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan6 * 60u), getPressureVal(simpleComplianceType, newPressure6));
               simpleComplianceSession.AddEvent(newIPAPPressureChange);

               index += 3;
            }

               break;
            default:
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 3;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
      }
      }

      /// <summary>
      /// Nunit parse for EPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseEPAPpressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseEPAPpressureChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parses EPAP pressure state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseEPAPpressureChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // EPAP (0x0B) is accepted for the same three types as IPAP and with the same scaling.
         switch (simpleComplianceType)
         {
            case SimpleComplianceType.BiLevel:
            case SimpleComplianceType.MicroBiPaP:
            case SimpleComplianceType.MicroBiFlex:
            {
               // this is handled the same between all BiLevel pressure times
               byte newPressure7 = rawComplianceEventSession[index + 1];
               byte minutesAfterRecordingBegan7 = rawComplianceEventSession[index + 2];
               PressureChangeEvent newEPAPPressureChange = new PressureChangeEvent(PressureChangeEventType.PrescribedEPAP, 
                   PressureChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan7 * 60u), getPressureVal(simpleComplianceType, newPressure7));
               simpleComplianceSession.AddEvent(newEPAPPressureChange);

               index += 3;
            }

               break;
            default:
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 3;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
      }
      }

      /// <summary>
      /// Nunit parse for flex setting state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseFlexComfortSettingChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseFlexComfortSettingChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }

      /// <summary>
      /// Parsed flex selection state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseFlexComfortSettingChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Flex changes are accepted only for MicroCFLEX and MicroBiFlex. The setting byte is
         // stored raw, without getPressureVal.
         if (simpleComplianceType == SimpleComplianceType.MicroCFLEX || simpleComplianceType == SimpleComplianceType.MicroBiFlex)
          {
               byte newSetting3 = rawComplianceEventSession[index + 1];
               byte minutesAfterRecordingBegan10 = rawComplianceEventSession[index + 2];
               SettingsChangeEvent newFlexChange = new SettingsChangeEvent(SettingsChangeEventType.FlexComfort, 
                       SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan10 * 60u), newSetting3);
               simpleComplianceSession.AddEvent(newFlexChange);
                       index += 3;
          }
          else
          {
               // Parsing error - Invalid compliance event content in compliance event function
               // whole thing is deemed bogus
               index += 3;
               throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
          }
      }

      /// <summary>
      /// Nunit parse for humidifier setting state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      public static void nunitParseHumidifierSettingChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         parseHumidifierSettingChange(simpleComplianceType, simpleComplianceSession, rawComplianceEventSession, ref index);
      }
   
      /// <summary>
      /// Parsed humidifier setting state change event.
      /// </summary>
      /// <param name="simpleComplianceType">Simple compliance type</param>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="rawComplianceEventSession">Raw session</param>
      /// <param name="index">Index</param>
      private static void parseHumidifierSettingChange(SimpleComplianceType simpleComplianceType, TherapySession simpleComplianceSession, RawSession rawComplianceEventSession, ref int index)
      {
         // Humidity changes are accepted for all four Micro types. The setting byte is stored raw.
         if (simpleComplianceType == SimpleComplianceType.MicroCFLEX || simpleComplianceType == SimpleComplianceType.MicroCPAP || simpleComplianceType == SimpleComplianceType.MicroBiPaP || simpleComplianceType == SimpleComplianceType.MicroBiFlex)
          {
             byte newSetting2 = rawComplianceEventSession[index + 1];
             byte minutesAfterRecordingBegan9 = rawComplianceEventSession[index + 2];
             SettingsChangeEvent newHumidChange = new SettingsChangeEvent(SettingsChangeEventType.Humidity, 
                     SettingsChangeEvent.CalcRelativeTime(simpleComplianceSession.LastEventRelativeTime, minutesAfterRecordingBegan9 * 60u), newSetting2);
             simpleComplianceSession.AddEvent(newHumidChange);
             index += 3;
          }
          else
          {
             // Parsing error - Invalid compliance event content in compliance event function
             // whole thing is deemed bogus
             index += 3;
             throw new InvalidSmartcardFormatException("CDB: Invalid Event Type and event pair");
          }
      }

      /// <summary>
      /// Nunit parse for time rollover event.
      /// </summary>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="index">Rollover event</param>
      public static void nunitParseTimeRollover(TherapySession simpleComplianceSession, ref int index)
      {
         // The rollover wrapper moves index by one and adds 255 minutes, with no type check.
         parseTimeRollover(simpleComplianceSession, ref index);
      }

      /// <summary>
      /// Parses time rollover event.
      /// </summary>
      /// <param name="simpleComplianceSession">Therapy session</param>
      /// <param name="index">Rollover event</param>
      private static void parseTimeRollover(TherapySession simpleComplianceSession, ref int index)
      {
         // timeRollover is just marker, can be treated as indicating an additional 255 minutes has passed in the session
         simpleComplianceSession.AdjustLastEventTimeByMinutes(255);
         // The marker has no payload, so only its code byte is stepped over. Two markers in a row
         // add 510 minutes before the next event's own minutes byte is applied.
         index++;
      }
   #endregion ManageComplianceEvents
   }
}
