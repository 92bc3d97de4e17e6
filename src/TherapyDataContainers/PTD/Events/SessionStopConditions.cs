namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// How a session stopped.
    /// </summary>
    public enum SessionStopConditions
    {
        Unknown,

        ManualButtonPress,

        SerialCommand,

        AutoOff,

        SafetyStop,

        /// <summary>A software error.</summary>
        ErrorState,

        /// <summary>Loss of mains power.</summary>
        LineLoss,

        AbnormalSessionEnd,

        ModeChange,

        TherapyStopped,

        PowerOff
    }
}
