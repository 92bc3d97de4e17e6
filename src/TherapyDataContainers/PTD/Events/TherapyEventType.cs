/*
 * Names the respiratory events and alarms that a TherapyEvent records, each with an optional float
 * value that is 0 when none is given. Apnea is numbered 0, so a default value of this type reads
 * as Apnea rather than as no event.
 */
namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of respiratory event and alarm that a device records.
    /// </summary>
    public enum TherapyEventType
    {
        Apnea,
        Hypopnea,
        FlowLimitation,
        VariableBreathing,
        CheyneStokes_CA,
        MixedSleepApnea,
        VibratorySnore,
        PartialTotalOcclusion_PTO,
        Snore,
        CSR,
        LargeLeak,
        VSDelimitAppliedPressure,
        MildSnoring,
        ModerateSnoring,
        SevereSnoring,
        CircuitDisconnect,
        DefectiveSensor,
        BatteryLow,
        HighPressure,
        LowPressure,
        Leak,
        Speed,
        Ti,
        NoBreathAlarm,
        ManualHighPressureAlarm,
        LowPressureAlarm,
        HighPressureAlarm,
        NoPatientAlarm,
        HighLeakAlarm,
        ShallowBreath,
        PositiveEvent,
        NegativeEvent,
        UserComment,
        PatientUsageStateChange,
        AutoHumidifierOn,
        AutoHumidifierOff,
        PatientOnTherapy,
        PatientAssistNightly,
        Hypoventilation,
        TreatableEvent,
        ClearAirway,
        FlexPressureInhale,
        /// <summary>
        /// FlexPressureSupport is the last member and is numbered 42; any member added above it
        /// shifts its number.
        /// </summary>
        FlexPressureSupport
    }
}
