namespace CalveLin.TherapyDataContainers.Exception
{
    /// <summary>
    /// Thrown when a smart card's data does not follow its format.
    /// </summary>
    public class InvalidSmartcardFormatException : System.Exception
    {
        /// <summary>
        /// Initializes a new exception with a message.
        /// </summary>
        /// <param name="message">What is wrong.</param>
        public InvalidSmartcardFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new exception with a message and the exception that caused it.
        /// </summary>
        /// <param name="message">What is wrong.</param>
        /// <param name="innerException">The exception that caused it.</param>
        public InvalidSmartcardFormatException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
