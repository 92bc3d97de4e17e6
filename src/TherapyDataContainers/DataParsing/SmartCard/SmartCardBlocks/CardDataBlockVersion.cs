namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>
    /// The versions of the card data block, as the card data control block records them.
    /// </summary>
    public static class CardDataBlockVersion
    {
        /// <summary>No card data.</summary>
        public const uint Empty = 0;

        /// <summary>Simple-compliance log.</summary>
        public const uint SimpleCompliance = 1;

        /// <summary>Simple-compliance log of a VPAP device.</summary>
        public const uint SimpleComplianceVpap = 2;

        /// <summary>SmartAuto CPAP detail data.</summary>
        public const uint SmartAutoCPAP = 3;

        /// <summary>Simple-compliance log of a bi-level device.</summary>
        public const uint SimpleComplianceBiLevel = 4;

        /// <summary>Ventilator detail data, version 1.</summary>
        public const uint Ventilator = 6;

        /// <summary>SleepXPaP detail data.</summary>
        public const uint SleepXPaP = 7;

        /// <summary>SleepXPaP detail data, second version.</summary>
        public const uint SleepXPaP2 = 8;

        /// <summary>Simple-compliance log of an auto-SV device.</summary>
        public const uint SimpleComplianceAutoSV = 9;

        /// <summary>Ventilator detail data, version 1 (second device).</summary>
        public const uint Ventilator2 = 10;

        /// <summary>Ventilator detail data, version 2.</summary>
        public const uint VentilatorV2 = 12;

        /// <summary>SleepXPaP detail data, third version.</summary>
        public const uint SleepXPaP3 = 13;

        /// <summary>Ventilator detail data, version 3.</summary>
        public const uint VentilatorV3 = 14;

        /// <summary>A card data block in error.</summary>
        public const uint Error = 0xFF;

        /// <summary>An invalid card data block.</summary>
        public const uint Invalid2 = 0xFE;
    }
}
