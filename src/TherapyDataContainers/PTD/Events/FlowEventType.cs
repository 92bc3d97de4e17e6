namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of flow, leak and breathing value that a device records.
    /// </summary>
    public enum FlowEventType
    {
        Normal,
        SmoothedLeakUpdate,
        SmartcardAvgIntentionalLeak,
        SmartCardAvgExhaledTidalVolume,
        SmartcardPeakInsFlow,
        PctTrigPresBreaths,
        BreathRate,
        TidalVolume,
        SmartcardRRatio,
        PeakFlowRate,
        PeakMinuteVentilation,
        AverageLeak,
        RespiratoryRate,
        PeakVolume,
        ResetCounter,
        LowPressure,
        PsMinimum,
        PsMaximum,
        LeakRateAt95Pct,
        LeakRateAverage
    }
}
