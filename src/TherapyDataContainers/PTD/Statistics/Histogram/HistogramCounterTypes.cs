namespace CalveLin.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// The counters that a pressure histogram keeps at each pressure.
    /// </summary>
    public enum HistogramCounterTypes
    {
        AvgLeak,

        SnoreIndex,

        FlowLimIndex,

        LargeLeak,

        ApneaIndex,

        /// <summary>Unobstructed airway index.</summary>
        UA_Index,

        RERA_Index,

        CheyneStokesIndex,

        SecondsAtPressure
    }
}
