namespace CalveLin.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// The pressure that a histogram's counters were kept at; the names of one pressure share its value.
    /// </summary>
    public enum PressureType
    {
        /// <summary>CPAP pressure.</summary>
        Cpap = 0,

        /// <summary>Inspiratory pressure.</summary>
        Ipap = 1,

        /// <summary>Expiratory pressure.</summary>
        Epap = 2,

        /// <summary>End-exhalation pressure: the CPAP pressure.</summary>
        EndExhalation = Cpap,

        /// <summary>The actual (inspiratory) pressure.</summary>
        Actual = Ipap,

        /// <summary>The pressure during exhale relief: the expiratory pressure.</summary>
        ExhaleRelief = Epap
    }
}
