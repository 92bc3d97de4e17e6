namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of respiratory event and alarm that a device records.
    /// </summary>
    public enum TherapyEventType
    {
        /// <summary>Apnea.</summary>
        Apnea,

        /// <summary>Hypopnea.</summary>
        Hypopnea,

        /// <summary>Flow limitation.</summary>
        FlowLimitation,

        /// <summary>Variable breathing.</summary>
        VariableBreathing,

        /// <summary>Cheyne stokes ca.</summary>
        CheyneStokes_CA,

        /// <summary>Mixed sleep apnea.</summary>
        MixedSleepApnea,

        /// <summary>Vibratory snore.</summary>
        VibratorySnore,

        /// <summary>Partial total occlusion pto.</summary>
        PartialTotalOcclusion_PTO,

        /// <summary>Snore.</summary>
        Snore,

        /// <summary>CSR.</summary>
        CSR,

        /// <summary>Large leak.</summary>
        LargeLeak,

        /// <summary>Vsdelimit applied pressure.</summary>
        VSDelimitAppliedPressure,

        /// <summary>Mild snoring.</summary>
        MildSnoring,

        /// <summary>Moderate snoring.</summary>
        ModerateSnoring,

        /// <summary>Severe snoring.</summary>
        SevereSnoring,

        /// <summary>Circuit disconnect.</summary>
        CircuitDisconnect,

        /// <summary>Defective sensor.</summary>
        DefectiveSensor,

        /// <summary>Battery low.</summary>
        BatteryLow,

        /// <summary>High pressure.</summary>
        HighPressure,

        /// <summary>Low pressure.</summary>
        LowPressure,

        /// <summary>Leak.</summary>
        Leak,

        /// <summary>Speed.</summary>
        Speed,

        /// <summary>Ti.</summary>
        Ti,

        /// <summary>No breath alarm.</summary>
        NoBreathAlarm,

        /// <summary>Manual high pressure alarm.</summary>
        ManualHighPressureAlarm,

        /// <summary>Low pressure alarm.</summary>
        LowPressureAlarm,

        /// <summary>High pressure alarm.</summary>
        HighPressureAlarm,

        /// <summary>No patient alarm.</summary>
        NoPatientAlarm,

        /// <summary>High leak alarm.</summary>
        HighLeakAlarm,

        /// <summary>Shallow breath.</summary>
        ShallowBreath,

        /// <summary>Positive event.</summary>
        PositiveEvent,

        /// <summary>Negative event.</summary>
        NegativeEvent,

        /// <summary>User comment.</summary>
        UserComment,

        /// <summary>Patient usage state change.</summary>
        PatientUsageStateChange,

        /// <summary>Auto humidifier on.</summary>
        AutoHumidifierOn,

        /// <summary>Auto humidifier off.</summary>
        AutoHumidifierOff,

        /// <summary>Patient on therapy.</summary>
        PatientOnTherapy,

        /// <summary>Patient assist nightly.</summary>
        PatientAssistNightly,

        /// <summary>Hypoventilation.</summary>
        Hypoventilation,

        /// <summary>Treatable event.</summary>
        TreatableEvent,

        /// <summary>Clear airway.</summary>
        ClearAirway,

        /// <summary>Flex pressure inhale.</summary>
        FlexPressureInhale,

        /// <summary>Flex pressure support.</summary>
        FlexPressureSupport
    }
}
