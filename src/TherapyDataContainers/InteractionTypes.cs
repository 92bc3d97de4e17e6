namespace CalveLin.TherapyDataContainers
{
    /// <summary>
    /// How the therapy data was read from the device.
    /// </summary>
    public enum InteractionTypes
    {
        SmartCard,

        SimpleComplianceEventCDB,

        /// <summary>A SmartAuto CPAP card data block.</summary>
        AutoCPAP,

        /// <summary>A SleepXPaP card data block.</summary>
        Sleep,

        /// <summary>A ventilator card data block, version 6.</summary>
        CMSEven20Extended,

        /// <summary>A ventilator card data block, version 10.</summary>
        VentilatorExtended,

        /// <summary>A ventilator card data block, version 12.</summary>
        SmartcardRead,

        /// <summary>A ventilator card data block, version 14.</summary>
        MaskOn
    }
}
