namespace CalveLin.TherapyDataContainers.PTD
{
    /// <summary>
    /// A patient's therapy device and the therapy data read from it.
    /// </summary>
    public class PatientTherapyDeviceData
    {
        /// <summary>
        /// Gets or sets the device's serial number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the device's model number.
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// Gets or sets the device's firmware version.
        /// </summary>
        public string DeviceFirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the ID of the device's modem, where it has one.
        /// </summary>
        public string ModemEncoreID { get; set; }

        /// <summary>
        /// Gets or sets how the data was read.
        /// </summary>
        public InteractionTypes InteractionType { get; set; }

        /// <summary>
        /// Gets or sets the therapy sessions.
        /// </summary>
        public TherapySessions Sessions { get; set; }
    }
}
