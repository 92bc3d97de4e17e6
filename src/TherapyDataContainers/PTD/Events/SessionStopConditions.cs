namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// How a session stopped.
    /// </summary>
    public enum SessionStopConditions
    {
        /// <summary>Not known.</summary>
        Unknown,

        /// <summary>The user pressed the button.</summary>
        ManualButtonPress,

        /// <summary>A command on the serial interface.</summary>
        SerialCommand,

        /// <summary>Auto-off.</summary>
        AutoOff,

        /// <summary>A safety stop.</summary>
        SafetyStop,

        /// <summary>A software error.</summary>
        ErrorState,

        /// <summary>Loss of mains power.</summary>
        LineLoss,

        /// <summary>An abnormal end.</summary>
        AbnormalSessionEnd,

        /// <summary>A change of therapy mode.</summary>
        ModeChange,

        /// <summary>Therapy stopped.</summary>
        TherapyStopped,

        /// <summary>The device was powered off.</summary>
        PowerOff
    }
}
