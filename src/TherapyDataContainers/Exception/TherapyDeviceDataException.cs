namespace CalveLin.TherapyDataContainers.Exception
{
    /// <summary>
    /// Thrown when device data cannot be converted to patient therapy data.
    /// </summary>
    public class TherapyDeviceDataException : System.Exception
    {
        /// <summary>
        /// Initializes a new exception with a message.
        /// </summary>
        /// <param name="message">What is wrong.</param>
        public TherapyDeviceDataException(string message)
            : base(message)
        {
        }
    }
}
