namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a SleepXPaP session (CDB versions 8 and 13).
    /// </summary>
    public class SleepTrendSummary2 : SleepTrendSummary
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public SleepTrendSummary2(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        /// <summary>
        /// Gets or sets the humidifier setting.
        /// </summary>
        public uint HumidifierSetting { get; set; }

        /// <summary>
        /// Gets or sets the ramp activations.
        /// </summary>
        public uint RampActivation { get; set; }

        /// <summary>
        /// Gets or sets the flex setting.
        /// </summary>
        public float FlexSetting { get; set; }

        /// <summary>
        /// Gets or sets the CPAP setting, in cmH2O.
        /// </summary>
        public float CPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the EPAP setting, in cmH2O.
        /// </summary>
        public float EPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the IPAP setting, in cmH2O.
        /// </summary>
        public float IPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the lowest auto-CPAP setting, in cmH2O.
        /// </summary>
        public float MinAPAPSetting { get; set; }

        /// <summary>
        /// Gets or sets the highest auto-CPAP setting, in cmH2O.
        /// </summary>
        public float MaxAPAPSetting { get; set; }
    }
}
