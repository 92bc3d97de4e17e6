namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of flow, leak and breathing value that a device records.
    /// </summary>
    public enum FlowEventType
    {
        /// <summary>Normal.</summary>
        Normal,

        /// <summary>Smoothed leak update.</summary>
        SmoothedLeakUpdate,

        /// <summary>Smartcard avg intentional leak.</summary>
        SmartcardAvgIntentionalLeak,

        /// <summary>Smart card avg exhaled tidal volume.</summary>
        SmartCardAvgExhaledTidalVolume,

        /// <summary>Smartcard peak ins flow.</summary>
        SmartcardPeakInsFlow,

        /// <summary>Pct trig pres breaths.</summary>
        PctTrigPresBreaths,

        /// <summary>Breath rate.</summary>
        BreathRate,

        /// <summary>Tidal volume.</summary>
        TidalVolume,

        /// <summary>Smartcard rratio.</summary>
        SmartcardRRatio,

        /// <summary>Peak flow rate.</summary>
        PeakFlowRate,

        /// <summary>Peak minute ventilation.</summary>
        PeakMinuteVentilation,

        /// <summary>Average leak.</summary>
        AverageLeak,

        /// <summary>Respiratory rate.</summary>
        RespiratoryRate,

        /// <summary>Peak volume.</summary>
        PeakVolume,

        /// <summary>Reset counter.</summary>
        ResetCounter,

        /// <summary>Low pressure.</summary>
        LowPressure,

        /// <summary>Ps minimum.</summary>
        PsMinimum,

        /// <summary>Ps maximum.</summary>
        PsMaximum,

        /// <summary>Leak rate at95pct.</summary>
        LeakRateAt95Pct,

        /// <summary>Leak rate average.</summary>
        LeakRateAverage
    }
}
