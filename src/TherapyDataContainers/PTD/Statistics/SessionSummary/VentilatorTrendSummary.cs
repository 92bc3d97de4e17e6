namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a ventilator session (CDB versions 6 and 10).
    /// </summary>
    public class VentilatorTrendSummary : TherapyDeviceSummary
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public VentilatorTrendSummary(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        /// <summary>
        /// Gets or sets the average breath rate, per minute.
        /// </summary>
        public uint AvgBreathRate { get; set; }

        /// <summary>
        /// Gets or sets the share of patient-triggered breaths, in percent.
        /// </summary>
        public uint AvgTrigBreath { get; set; }

        /// <summary>
        /// Gets or sets the number of apneas.
        /// </summary>
        public uint ApneaCount { get; set; }

        /// <summary>
        /// Gets or sets the average CPAP pressure, in cmH2O.
        /// </summary>
        public uint AvgCPAP { get; set; }

        /// <summary>
        /// Gets or sets the average IPAP, in cmH2O.
        /// </summary>
        public uint AvgIPAP { get; set; }

        /// <summary>
        /// Gets or sets the average EPAP, in cmH2O.
        /// </summary>
        public uint AvgEPAP { get; set; }

        /// <summary>
        /// Gets or sets the average peak inspiratory flow.
        /// </summary>
        public uint AvgPeakInsFlow { get; set; }

        /// <summary>
        /// Gets or sets the average leak.
        /// </summary>
        public uint AvgLeak { get; set; }

        /// <summary>
        /// Gets or sets the average inspiratory time.
        /// </summary>
        public uint AvgTiTotal { get; set; }

        /// <summary>
        /// Gets or sets the average exhaled tidal volume, in ml.
        /// </summary>
        public uint AvgExhaledTidal { get; set; }

        /// <summary>
        /// Gets or sets the average minute ventilation, in L/min.
        /// </summary>
        public float AverageMinuteVent { get; set; }
    }
}
