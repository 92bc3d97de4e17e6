namespace CalveLin.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// The trend summary of a session: the device's figures for the whole session.
    /// </summary>
    public class TherapyDeviceSummary : SessionStatisticData
    {
        /// <summary>
        /// Initializes a new summary.
        /// </summary>
        /// <param name="therapyMode">The session's therapy mode.</param>
        public TherapyDeviceSummary(TherapyModes therapyMode)
        {
            TherapyMode = therapyMode;
        }

        /// <summary>
        /// Gets or sets the session's therapy mode.
        /// </summary>
        public TherapyModes TherapyMode { get; set; }
    }
}
