namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of pressure that a device records.
    /// </summary>
    public enum PressureChangeEventType
    {
        /// <summary>Prescribed cpap.</summary>
        PrescribedCPAP,

        /// <summary>Prescribed ipap.</summary>
        PrescribedIPAP,

        /// <summary>Prescribed epap.</summary>
        PrescribedEPAP,

        /// <summary>Actual.</summary>
        Actual,

        /// <summary>From flex.</summary>
        FromFlex,

        /// <summary>To flex.</summary>
        ToFlex,

        /// <summary>Cpap.</summary>
        Cpap,

        /// <summary>Ipap.</summary>
        Ipap,

        /// <summary>Epap.</summary>
        Epap,

        /// <summary>CPAP.</summary>
        CPAP,

        /// <summary>IPAP.</summary>
        IPAP,

        /// <summary>EPAP.</summary>
        EPAP,

        /// <summary>Ipap change.</summary>
        IpapChange,

        /// <summary>Epap change.</summary>
        EpapChange,

        /// <summary>Epap minimum.</summary>
        EpapMinimum,

        /// <summary>Epap maximum.</summary>
        EpapMaximum
    }
}
