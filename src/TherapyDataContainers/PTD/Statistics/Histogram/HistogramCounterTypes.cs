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
        UA_Index,
        RERA_Index,
        CheyneStokesIndex,
        SecondsAtPressure
    }
}
