namespace CalveLin.TherapyDataContainers.DataParsing.Interfaces
{
    /// <summary>
    /// Data in a device's own format, as read from the device.
    /// </summary>
    public interface IDeviceDataFormat
    {
    }
}
