using CalveLin.TherapyDataContainers.PTD;

namespace CalveLin.TherapyDataContainers.DataParsing.Interfaces
{
    /// <summary>
    /// Converts data in a device's own format into patient therapy data.
    /// </summary>
    public interface IDeviceDataFormatFactory
    {
        /// <summary>
        /// Converts the device data into the patient therapy device container.
        /// </summary>
        /// <param name="ptd">The container to fill.</param>
        /// <param name="ddf">The device data to convert.</param>
        void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf);
    }
}
