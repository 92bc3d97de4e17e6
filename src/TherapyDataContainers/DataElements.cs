namespace CalveLin.TherapyDataContainers
{
    /// <summary>
    /// The therapy data elements that a device setting can hold.
    /// </summary>
    public static class DataElements
    {
        /// <summary>
        /// Therapy device settings.
        /// </summary>
        public enum TD
        {
            /// <summary>EPAP, in cmH2O.</summary>
            EPAP,

            /// <summary>Expiratory pressure relief level.</summary>
            EPRLevel,

            /// <summary>Expiratory pressure relief type.</summary>
            EPRType,

            /// <summary>Inspiratory pressure relief level.</summary>
            IPRLevel,

            RampEnabled,

            /// <summary>Lowest IPAP, in cmH2O.</summary>
            MinIPAP,

            /// <summary>Lowest EPAP, in cmH2O.</summary>
            MinEPAP,

            /// <summary>Highest IPAP, in cmH2O.</summary>
            MaxIPAP,

            /// <summary>Highest EPAP, in cmH2O.</summary>
            MaxEPAP,

            IPAPHighLimit,

            /// <summary>Longest inspiratory time, in seconds.</summary>
            MaxInspTime,

            /// <summary>Highest IPAP (second range), in cmH2O.</summary>
            MaxIPAP2,

            /// <summary>Highest EPAP (second range), in cmH2O.</summary>
            MaxEPAP2,

            /// <summary>Highest pressure support, in cmH2O.</summary>
            MaxPS,

            /// <summary>Inspiratory/expiratory flow limit.</summary>
            IEFlowLimit,

            /// <summary>Apnea trigger criterion.</summary>
            EIApnTrigCrit,

            /// <summary>Apnea detection sensitivity.</summary>
            EIApnDetSens,

            /// <summary>Highest pressure support step.</summary>
            MaxEIPresSupport,

            /// <summary>Lowest pressure support step.</summary>
            MinEIPresSupport,

            /// <summary>Lowest IPAP (second range), in cmH2O.</summary>
            MinIPAP2,

            /// <summary>Lowest pressure support.</summary>
            MinPS,

            SmartStartLevel,

            /// <summary>Fixed backup respiratory rate.</summary>
            FixedBackupRR,

            /// <summary>Fixed backup inspiratory time.</summary>
            FixedBackupInspTime
        }
    }
}
