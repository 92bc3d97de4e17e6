namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of pressure that a device records.
    /// </summary>
    public enum PressureChangeEventType
    {
        PrescribedCPAP,
        PrescribedIPAP,
        PrescribedEPAP,
        Actual,
        FromFlex,
        ToFlex,
        Cpap,
        Ipap,
        Epap,
        CPAP,
        IPAP,
        EPAP,
        IpapChange,
        EpapChange,
        EpapMinimum,
        EpapMaximum
    }
}
