namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a SleepXPaP session (CDB version 7).
    /// </summary>
    public class SleepTrendSummary : TherapyDeviceSummary
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public SleepTrendSummary(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        /// <summary>
        /// Gets or sets the time in variable breathing.
        /// </summary>
        public System.TimeSpan MinutesVarBreathing { get; set; }

        /// <summary>
        /// Gets or sets the time in large leak.
        /// </summary>
        public System.TimeSpan MinutesLargeLeak { get; set; }

        /// <summary>
        /// Gets or sets the non-responsive apnea/hypopnea index.
        /// </summary>
        public float NRAHIndex { get; set; }

        /// <summary>
        /// Gets or sets the flow limitation index.
        /// </summary>
        public float FlowLimitationIndex { get; set; }

        /// <summary>
        /// Gets or sets the severe snoring index.
        /// </summary>
        public float SevereSnoringIndex { get; set; }

        /// <summary>
        /// Gets or sets the hypopnea index.
        /// </summary>
        public float HypopneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the apnea index.
        /// </summary>
        public float ApneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile leak.
        /// </summary>
        public float NinetyPctLeak { get; set; }

        /// <summary>
        /// Gets or sets the average leak.
        /// </summary>
        public float AvgLeak { get; set; }

        /// <summary>
        /// Gets or sets the highest leak.
        /// </summary>
        public float MaxLeak { get; set; }

        /// <summary>
        /// Gets or sets the time in apnea.
        /// </summary>
        public System.TimeSpan SecondsApnea { get; set; }

        /// <summary>
        /// Gets or sets the lowest titrated CPAP pressure, in cmH2O.
        /// </summary>
        public float MinTitratedCPAP { get; set; }

        /// <summary>
        /// Gets or sets the highest titrated CPAP pressure, in cmH2O.
        /// </summary>
        public float MaxTitratedCPAP { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile pressure, in cmH2O.
        /// </summary>
        public float NinetyPctPressure { get; set; }

        /// <summary>
        /// Gets or sets the average pressure, in cmH2O.
        /// </summary>
        public float AveragePressure { get; set; }

        /// <summary>
        /// Gets or sets the lowest EPAP setting, in cmH2O.
        /// </summary>
        public float MinEPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest IPAP setting, in cmH2O.
        /// </summary>
        public float MaxIPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest titrated EPAP, in cmH2O.
        /// </summary>
        public float MaxTitratedEPAP { get; set; }

        /// <summary>
        /// Gets or sets the highest titrated IPAP, in cmH2O.
        /// </summary>
        public float MaxTitratedIPAP { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile EPAP, in cmH2O.
        /// </summary>
        public float ninetyPctEPAP { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile IPAP, in cmH2O.
        /// </summary>
        public float ninetyPctIPAP { get; set; }

        /// <summary>
        /// Gets or sets the last CPAP pressure, in cmH2O.
        /// </summary>
        public float LastCPAPpressure { get; set; }

        /// <summary>
        /// Gets or sets the last EPAP pressure, in cmH2O.
        /// </summary>
        public float LastEPAPpressure { get; set; }

        /// <summary>
        /// Gets or sets the last IPAP pressure, in cmH2O.
        /// </summary>
        public float LastIPAPpressure { get; set; }

        /// <summary>
        /// Gets or sets the lowest auto-CPAP setting, in cmH2O.
        /// </summary>
        public float OverallMinAPAPsetting { get; set; }

        /// <summary>
        /// Gets or sets the highest auto-CPAP setting, in cmH2O.
        /// </summary>
        public float OverallMaxAPAPsetting { get; set; }
    }
}
