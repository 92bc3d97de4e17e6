namespace CalveLin.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// The pressure that a histogram's counters were kept at; the names of one pressure share its value.
    /// </summary>
    public enum PressureType
    {
        Cpap = 0,

        Ipap = 1,

        Epap = 2,

        /// <summary>End-exhalation pressure: the CPAP pressure.</summary>
        EndExhalation = Cpap,

        /// <summary>The actual (inspiratory) pressure.</summary>
        Actual = Ipap,

        /// <summary>The pressure during exhale relief: the expiratory pressure.</summary>
        ExhaleRelief = Epap
    }
}
