namespace CalveLin.TherapyDataContainers
{
    /// <summary>
    /// One device setting: a data element and its value.
    /// </summary>
    public class DeviceSetting
    {
        /// <summary>
        /// Initializes a new setting.
        /// </summary>
        /// <param name="element">The data element that the setting holds.</param>
        /// <param name="value">The setting's value.</param>
        public DeviceSetting(DataElements.TD element, object value)
        {
            Element = element;
            Value = value;
        }

        /// <summary>
        /// Gets the data element that the setting holds.
        /// </summary>
        public DataElements.TD Element { get; private set; }

        /// <summary>
        /// Gets the setting's value.
        /// </summary>
        public object Value { get; private set; }
    }
}
