namespace CalveLin.TherapyDataContainers
{
    /// <summary>
    /// The therapy mode of a session.
    /// </summary>
    public enum TherapyModes
    {
        /// <summary>Not set.</summary>
        NotSet,

        /// <summary>Not known or not parsed.</summary>
        Unknown,

        /// <summary>Continuous positive airway pressure.</summary>
        CPAP,

        /// <summary>CPAP with C-Flex.</summary>
        CPAPCFLEX,

        /// <summary>Auto-titrating CPAP.</summary>
        AutoCPAP,

        /// <summary>SmartAuto CPAP.</summary>
        SmartAuto,

        /// <summary>C-Flex.</summary>
        CFLEX,

        /// <summary>Auto CPAP with C-Flex.</summary>
        AutoCFLEX,

        /// <summary>Auto CPAP with C-Flex (sleep mode).</summary>
        CPAPautoCSLEEP,

        /// <summary>Auto PAP.</summary>
        APAP,

        /// <summary>CPAP, pressure control.</summary>
        CPAP_PC,

        /// <summary>Bi-level.</summary>
        BiLevel,

        /// <summary>Bi-level with Bi-Flex.</summary>
        BiFlex,

        /// <summary>Bi-level PAP.</summary>
        BIPAP,

        /// <summary>Bi-Flex.</summary>
        BiFLEX,

        /// <summary>Auto bi-level.</summary>
        AutoBiPAP,

        /// <summary>Auto bi-level with Bi-Flex.</summary>
        AutoBiFLEX,

        /// <summary>Bi-level, standard.</summary>
        BIPAP_STD,

        /// <summary>Bi-level, spontaneous/timed.</summary>
        BIPAP_ST,

        /// <summary>Bi-level, spontaneous/timed with auto backup.</summary>
        BIPAP_STA,

        /// <summary>Bi-level with AVAPS.</summary>
        BIPAP_AVAPS,

        /// <summary>Bi-level, adaptive servo-ventilation.</summary>
        BIPAP_ASV,

        /// <summary>Bi-level, spontaneous.</summary>
        CPAP_VPaP_S,

        /// <summary>Bi-level, timed.</summary>
        CPAP_VPaP_T,

        /// <summary>AVAPS-AE.</summary>
        AVAPS_AE,

        /// <summary>ASV with auto EPAP.</summary>
        ASV_AE,

        /// <summary>Variable EPAP.</summary>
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
