namespace CalveLin.TherapyDataContainers.DataParsing.Interfaces
{
    /// <summary>
    /// Reads one block of a smart card image, and converts it into patient therapy data.
    /// </summary>
    public interface IDeviceDataFormatFactoryFromSmartCard : IDeviceDataFormatFactory
    {
        /// <summary>
        /// Reads the block that lies between the given addresses of the card image.
        /// </summary>
        /// <param name="data">The card image.</param>
        /// <param name="start">The block's first address (or, for a log, its head).</param>
        /// <param name="end">The block's last address (or, for a log, its tail).</param>
        /// <returns>The block.</returns>
        IDeviceDataFormat Create(byte[] data, uint start, uint end);
    }
}
