namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a ventilator session (CDB version 14).
    /// </summary>
    public class VentilatorTrendSummary3 : TherapyDeviceSummary
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public VentilatorTrendSummary3(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        /// <summary>
        /// Gets or sets the flex setting.
        /// </summary>
        public float FlexSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest pressure setting, in cmH2O.
        /// </summary>
        public float MaxPressureSetting { get; set; }

        /// <summary>
        /// Gets or sets the lowest EPAP setting, in cmH2O.
        /// </summary>
        public float MinEPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest EPAP setting, in cmH2O.
        /// </summary>
        public float MaxEPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the lowest pressure support setting, in cmH2O.
        /// </summary>
        public float MinPressureSupportSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest pressure support setting, in cmH2O.
        /// </summary>
        public float MaxPressureSupportSetting { get; set; }

        /// <summary>
        /// Gets or sets the breath rate setting.
        /// </summary>
        public uint BreathRateSetting { get; set; }

        /// <summary>
        /// Gets or sets the share of patient-triggered breaths, in percent.
        /// </summary>
        public float PctPatientTriggeredBreaths { get; set; }

        /// <summary>
        /// Gets or sets the share of the night in variable breathing, in percent.
        /// </summary>
        public float PctNightInVariableBreathing { get; set; }

        /// <summary>
        /// Gets or sets the share of the night in Cheyne-Stokes respiration, in percent.
        /// </summary>
        public float PctNightInCSR { get; set; }

        /// <summary>
        /// Gets or sets the clear airway apnea index.
        /// </summary>
        public float ClearAirwayApneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the obstructed airway apnea index.
        /// </summary>
        public float ObstructedAirwayApneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the hypopnea index.
        /// </summary>
        public float HypopneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the large-leak apnea/hypopnea index.
        /// </summary>
        public float LargeLeakAHIndex { get; set; }

        /// <summary>
        /// Gets or sets the severe snore index.
        /// </summary>
        public float SevereSnoreIndex { get; set; }

        /// <summary>
        /// Gets or sets the flow limitation index.
        /// </summary>
        public float FlowLimitationIndex { get; set; }

        /// <summary>
        /// Gets or sets the obstructed breathing index.
        /// </summary>
        public float ObstructedBreathingIndex { get; set; }

        /// <summary>
        /// Gets or sets the time in large leak.
        /// </summary>
        public System.TimeSpan MinutesLargeLeak { get; set; }

        /// <summary>
        /// Gets or sets the average leak.
        /// </summary>
        public float AverageLeak { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile leak.
        /// </summary>
        public float NinetyPctLeak { get; set; }

        /// <summary>
        /// Gets or sets the average breath rate, per minute.
        /// </summary>
        public uint AverageBreathRate { get; set; }

        /// <summary>
        /// Gets or sets the average minute ventilation.
        /// </summary>
        public float AverageMinuteVent { get; set; }

        /// <summary>
        /// Gets or sets the average EPAP, in cmH2O.
        /// </summary>
        public float AverageEPAPPressure { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile EPAP, in cmH2O.
        /// </summary>
        public float NinetyPctEPAPPressure { get; set; }

        /// <summary>
        /// Gets or sets the average pressure support, in cmH2O.
        /// </summary>
        public float AveragePressureSupport { get; set; }
    }
}
