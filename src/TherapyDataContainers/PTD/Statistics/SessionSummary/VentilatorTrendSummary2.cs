namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a ventilator session (CDB version 12).
    /// </summary>
    public class VentilatorTrendSummary2 : VentilatorTrendSummary
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public VentilatorTrendSummary2(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        /// <summary>
        /// Gets or sets the average peak IPAP, in cmH2O.
        /// </summary>
        public uint AvgPeakIPAP { get; set; }

        /// <summary>
        /// Gets or sets the lowest IPAP setting, in cmH2O.
        /// </summary>
        public uint MinIPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest IPAP setting, in cmH2O.
        /// </summary>
        public uint MaxIPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the share of the night in periodic breathing, in percent.
        /// </summary>
        public uint PctNightInPeriodicBreathing { get; set; }

        /// <summary>
        /// Gets or sets the share of the night in Cheyne-Stokes respiration, in percent.
        /// </summary>
        public uint PctNightInCSR { get; set; }

        /// <summary>
        /// Gets or sets the highest leak.
        /// </summary>
        public uint MaxLeak { get; set; }

        /// <summary>
        /// Gets or sets the 90th percentile leak.
        /// </summary>
        public uint NinetyPctLeak { get; set; }

        /// <summary>
        /// Gets or sets the time in large leak.
        /// </summary>
        public System.TimeSpan MinutesLargeLeak { get; set; }

        /// <summary>
        /// Gets or sets the apnea index.
        /// </summary>
        public uint ApneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the hypopnea index.
        /// </summary>
        public uint HypopneaIndex { get; set; }

        /// <summary>
        /// Gets or sets the Cheyne-Stokes respiration figure.
        /// </summary>
        public uint CSR { get; set; }
    }
}
