namespace CalveLin.TherapyDataContainers
{
    /// <summary>
    /// The therapy mode of a session.
    /// </summary>
    public enum TherapyModes
    {
        NotSet,

        Unknown,

        /// <summary>Continuous positive airway pressure.</summary>
        CPAP,

        CPAPCFLEX,

        AutoCPAP,

        SmartAuto,

        CFLEX,

        AutoCFLEX,

        /// <summary>Auto CPAP with C-Flex (sleep mode).</summary>
        CPAPautoCSLEEP,

        APAP,

        /// <summary>CPAP, pressure control.</summary>
        CPAP_PC,

        BiLevel,

        BiFlex,

        BIPAP,

        BiFLEX,

        AutoBiPAP,

        AutoBiFLEX,

        /// <summary>Bi-level, standard.</summary>
        BIPAP_STD,

        /// <summary>Bi-level, spontaneous/timed.</summary>
        BIPAP_ST,

        /// <summary>Bi-level, spontaneous/timed with auto backup.</summary>
        BIPAP_STA,

        BIPAP_AVAPS,

        /// <summary>Bi-level, adaptive servo-ventilation.</summary>
        BIPAP_ASV,

        /// <summary>Bi-level, spontaneous.</summary>
        CPAP_VPaP_S,

        /// <summary>Bi-level, timed.</summary>
        CPAP_VPaP_T,

        AVAPS_AE,

        /// <summary>ASV with auto EPAP.</summary>
        ASV_AE,

        VariableEpap,

        /// <summary>Assisted pressure control.</summary>
        APAC,

        /// <summary>Assisted pressure control, selectable.</summary>
        APAC_SELECTABLE,

        /// <summary>Volume SIMV.</summary>
        VSIMV,

        /// <summary>SIMV with pressure support.</summary>
        SIMV_PSV,

        /// <summary>Pressure SIMV.</summary>
        PSIMV,

        /// <summary>Proportional assist ventilation.</summary>
        PAV
    }
}
