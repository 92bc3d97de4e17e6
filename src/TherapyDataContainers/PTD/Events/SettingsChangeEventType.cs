/*
 * Names the setting that a SettingsChangeEvent gives a new float value for. Members are numbered
 * from 0 in declaration order, so CP is the default value and inserting a member renumbers every
 * later one.
 */
namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of device setting that a change event records.
    /// </summary>
    public enum SettingsChangeEventType
    {
        CP,
        CPAP,
        IPAP,
        EPAP,
        AutoCPAPMin,
        AutoCPAPMax,
        FlexComfort,
        Humidity,
        EpapSetting,
        IpapSetting,
        Ramp,
        RampStartTime,
        MinEPAPMask,
        MinIPAPMask,
        MinEPAPTubing,
        MaxEPAPMask,
        MaxIPAPMask,
        MaxIPAPTubing,
        CPAPMask,
        CPAPTubing,
        MinTherapyPressure,
        MaxTherapyPressure,
        RiseTime,
        BackUpRate,
        TriggerPressure,
        MaxPressure,
        MinPressure,
        MinEpap,
        DhEpap
    }
}
