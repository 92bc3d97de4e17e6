using System;

namespace Encore.Utilities
{
    /// <summary>
    /// Conversions between the device's raw values and .NET types.
    /// </summary>
    public static class Conversions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Converts a C time value (seconds since 1970-01-01 00:00:00) to a DateTime.
        /// </summary>
        /// <param name="seconds1970">Seconds since 1970-01-01 00:00:00.</param>
        /// <returns>The date and time that the value stands for.</returns>
        public static DateTime CtimeStructureToDateTime(uint seconds1970)
        {
            return Epoch.AddSeconds(seconds1970);
        }
    }
}
