namespace CalveLin.TherapyDataContainers
{
    /// <summary>
    /// The source that a session's data was parsed from.
    /// </summary>
    public enum DeviceDataSource
    {
        NotSet,

        /// <summary>A simple-compliance smart card.</summary>
        SmartCard,

        /// <summary>A simple-compliance log written for the modem (CDB version 9).</summary>
        Modem,

        /// <summary>A SmartAuto CPAP card.</summary>
        ResSpiroPcode,

        /// <summary>A SleepXPaP card, CDB version 7.</summary>
        AdvancedComplianceBasicSleepXPaP,

        /// <summary>A SleepXPaP card, CDB version 8.</summary>
        AdvancedComplianceBasicSleepXPaPE,

        /// <summary>A SleepXPaP card, CDB version 13.</summary>
        AdvancedComplianceBasicSleepXPaPW,

        /// <summary>A ventilator card, CDB version 6.</summary>
        Ventilator_Pesa,

        /// <summary>A ventilator card, CDB version 10.</summary>
        Ventilator_BondiBlue,

        /// <summary>A ventilator card, CDB version 12.</summary>
        DataFromShortTerm,

        /// <summary>A ventilator card, CDB version 14.</summary>
        SmartCardV3Vent,

        TherapyDeviceLongTermTrend
    }
}
