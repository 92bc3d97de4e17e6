/*
 * Lists the ways a session can start, as kept in TherapySession.StartCondition; Unknown is
 * numbered 0, so an unset condition reads as Unknown.
 */
namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// How a session started.
    /// </summary>
    public enum SessionStartConditions
    {
        Unknown,
        ManualButtonPress,
        SerialCommand,
        AutoOn,
        ModeChange,
        ManualButtonPressBiFlex,
        SerialCommandBiFlex,
        AutoOnBiFlex,
        ModeChangeBiFlex,
        TherapyRestored,
        TherapyRestoredBiFlex
    }
}
