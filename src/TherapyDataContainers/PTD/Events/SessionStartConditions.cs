namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// How a session started.
    /// </summary>
    public enum SessionStartConditions
    {
        /// <summary>Not known.</summary>
        Unknown,

        /// <summary>The user pressed the button.</summary>
        ManualButtonPress,

        /// <summary>A command on the serial interface.</summary>
        SerialCommand,

        /// <summary>Auto-on.</summary>
        AutoOn,

        /// <summary>A change of therapy mode.</summary>
        ModeChange,

        /// <summary>The user pressed the button, Bi-Flex.</summary>
        ManualButtonPressBiFlex,

        /// <summary>A command on the serial interface, Bi-Flex.</summary>
        SerialCommandBiFlex,

        /// <summary>Auto-on, Bi-Flex.</summary>
        AutoOnBiFlex,

        /// <summary>A change of therapy mode, Bi-Flex.</summary>
        ModeChangeBiFlex,

        /// <summary>Therapy restored.</summary>
        TherapyRestored,

        /// <summary>Therapy restored, Bi-Flex.</summary>
        TherapyRestoredBiFlex
    }
}
