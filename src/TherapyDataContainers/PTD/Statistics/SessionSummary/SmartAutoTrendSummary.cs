namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a SmartAuto CPAP session.
    /// </summary>
    public class SmartAutoTrendSummary : TherapyDeviceSummary
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public SmartAutoTrendSummary(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        /// <summary>
        /// Gets or sets the lowest titrated CPAP pressure, in cmH2O.
        /// </summary>
        public uint MinTitratedCPAP { get; set; }

        /// <summary>
        /// Gets or sets the highest titrated CPAP pressure, in cmH2O.
        /// </summary>
        public uint MaxTitratedCPAP { get; set; }

        /// <summary>
        /// Gets or sets the variable breathing index.
        /// </summary>
        public uint VariableBreathingIndex { get; set; }

        /// <summary>
        /// Gets or sets the non-responsive apnea/hypopnea index.
        /// </summary>
        public uint NRAHIndex { get; set; }

        /// <summary>
        /// Gets or sets the severe snoring index.
        /// </summary>
        public uint SevereSnoringIndex { get; set; }

        /// <summary>
        /// Gets or sets the flow limitation index.
        /// </summary>
        public uint FlowLimitationIndex { get; set; }

        /// <summary>
        /// Gets or sets the hypopnea index.
        /// </summary>
        public uint HypopneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the apnea index.
        /// </summary>
        public uint ApneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile leak.
        /// </summary>
        public uint NinetyPctLeak { get; set; }

        /// <summary>
        /// Gets or sets the average leak.
        /// </summary>
        public uint AvgLeak { get; set; }

        /// <summary>
        /// Gets or sets the highest leak.
        /// </summary>
        public uint MaxLeak { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile pressure, in cmH2O.
        /// </summary>
        public float NinetyPctPressure { get; set; }

        /// <summary>
        /// Gets or sets the average pressure, in cmH2O.
        /// </summary>
        public float AvgPressure { get; set; }

        /// <summary>
        /// Gets or sets the time in large leak.
        /// </summary>
        public System.TimeSpan MinutesLargeLeak { get; set; }

        /// <summary>
        /// Gets or sets the time in apnea.
        /// </summary>
        public System.TimeSpan SecondsApnea { get; set; }

        /// <summary>
        /// Gets or sets the lowest pressure setting, in cmH2O.
        /// </summary>
        public uint OverallMinPressureSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest pressure setting, in cmH2O.
        /// </summary>
        public uint OverallMaxPressureSetting { get; set; }
    }
}
