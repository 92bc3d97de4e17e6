namespace CalveLin.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// The counters that a pressure histogram keeps at each pressure.
    /// </summary>
    public enum HistogramCounterTypes
    {
        /// <summary>Avg leak.</summary>
        AvgLeak,

        /// <summary>Snore index.</summary>
        SnoreIndex,

        /// <summary>Flow lim index.</summary>
        FlowLimIndex,

        /// <summary>Large leak.</summary>
        LargeLeak,

        /// <summary>Apnea index.</summary>
        ApneaIndex,

        /// <summary>Unobstructed airway index.</summary>
        UA_Index,

        /// <summary>RERA index.</summary>
        RERA_Index,

        /// <summary>Cheyne stokes index.</summary>
        CheyneStokesIndex,

        /// <summary>Seconds at pressure.</summary>
        SecondsAtPressure
    }
}
