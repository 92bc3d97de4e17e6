namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of device setting that a change event records.
    /// </summary>
    public enum SettingsChangeEventType
    {
        /// <summary>CP.</summary>
        CP,

        /// <summary>CPAP.</summary>
        CPAP,

        /// <summary>IPAP.</summary>
        IPAP,

        /// <summary>EPAP.</summary>
        EPAP,

        /// <summary>Auto cpapmin.</summary>
        AutoCPAPMin,

        /// <summary>Auto cpapmax.</summary>
        AutoCPAPMax,

        /// <summary>Flex comfort.</summary>
        FlexComfort,

        /// <summary>Humidity.</summary>
        Humidity,

        /// <summary>Epap setting.</summary>
        EpapSetting,

        /// <summary>Ipap setting.</summary>
        IpapSetting,

        /// <summary>Ramp.</summary>
        Ramp,

        /// <summary>Ramp start time.</summary>
        RampStartTime,

        /// <summary>Min epapmask.</summary>
        MinEPAPMask,

        /// <summary>Min ipapmask.</summary>
        MinIPAPMask,

        /// <summary>Min epaptubing.</summary>
        MinEPAPTubing,

        /// <summary>Max epapmask.</summary>
        MaxEPAPMask,

        /// <summary>Max ipapmask.</summary>
        MaxIPAPMask,

        /// <summary>Max ipaptubing.</summary>
        MaxIPAPTubing,

        /// <summary>Cpapmask.</summary>
        CPAPMask,

        /// <summary>Cpaptubing.</summary>
        CPAPTubing,

        /// <summary>Min therapy pressure.</summary>
        MinTherapyPressure,

        /// <summary>Max therapy pressure.</summary>
        MaxTherapyPressure,

        /// <summary>Rise time.</summary>
        RiseTime,

        /// <summary>Back up rate.</summary>
        BackUpRate,

        /// <summary>Trigger pressure.</summary>
        TriggerPressure,

        /// <summary>Max pressure.</summary>
        MaxPressure,

        /// <summary>Min pressure.</summary>
        MinPressure,

        /// <summary>Min epap.</summary>
        MinEpap,

        /// <summary>Dh epap.</summary>
        DhEpap
    }
}
