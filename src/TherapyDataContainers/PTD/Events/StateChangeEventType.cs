/*
 * Names the kind of state change that a StateChangeEvent records; the event carries only this kind
 * and its time from the session's start. Invalid is numbered 0, so a default value reads as
 * Invalid.
 */
namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of state change that a device records.
    /// </summary>
    public enum StateChangeEventType
    {
        Invalid,
        DeviceOn,
        SessionStart,
        SessionRampStart,
        SessionRampEnd,
        PatientConnect,
        PatientDisconnect,
        BlowerOn,
        BlowerOff,
        MachineOn,
        MachineOff,
        TherapyOn,
        AutoStart,
        IpapStart,
        EpapStart,
        RampOut,
        RampToFull,
        BeginPressureOS,
        EndPressureOS,
        EndRampToActualPressure,
        EndRampToMinPressure,
        EvaluationStart,
        StateChangeBegin,
        StateChangeComplete,
        StateChangeSettingsLoadBegin,
        DeviceChangeComplete,
        StartingMachine,
        StartingBlower,
        StopPressingStartStop,
        StopPressingStartStopTwice,
        CompleteStartSequence,
        TransitionToSpont,
        TransitionToTimed,
        TransitionToVariable,
        /// <summary>
        /// Max is numbered 34, one past the last other member, and its number grows with each
        /// member added before it.
        /// </summary>
        Max
    }
}
