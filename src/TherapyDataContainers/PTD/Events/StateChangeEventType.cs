namespace CalveLin.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// The kinds of state change that a device records.
    /// </summary>
    public enum StateChangeEventType
    {
        /// <summary>Invalid.</summary>
        Invalid,

        /// <summary>Device on.</summary>
        DeviceOn,

        /// <summary>Session start.</summary>
        SessionStart,

        /// <summary>Session ramp start.</summary>
        SessionRampStart,

        /// <summary>Session ramp end.</summary>
        SessionRampEnd,

        /// <summary>Patient connect.</summary>
        PatientConnect,

        /// <summary>Patient disconnect.</summary>
        PatientDisconnect,

        /// <summary>Blower on.</summary>
        BlowerOn,

        /// <summary>Blower off.</summary>
        BlowerOff,

        /// <summary>Machine on.</summary>
        MachineOn,

        /// <summary>Machine off.</summary>
        MachineOff,

        /// <summary>Therapy on.</summary>
        TherapyOn,

        /// <summary>Auto start.</summary>
        AutoStart,

        /// <summary>Ipap start.</summary>
        IpapStart,

        /// <summary>Epap start.</summary>
        EpapStart,

        /// <summary>Ramp out.</summary>
        RampOut,

        /// <summary>Ramp to full.</summary>
        RampToFull,

        /// <summary>Begin pressure os.</summary>
        BeginPressureOS,

        /// <summary>End pressure os.</summary>
        EndPressureOS,

        /// <summary>End ramp to actual pressure.</summary>
        EndRampToActualPressure,

        /// <summary>End ramp to min pressure.</summary>
        EndRampToMinPressure,

        /// <summary>Evaluation start.</summary>
        EvaluationStart,

        /// <summary>State change begin.</summary>
        StateChangeBegin,

        /// <summary>State change complete.</summary>
        StateChangeComplete,

        /// <summary>State change settings load begin.</summary>
        StateChangeSettingsLoadBegin,

        /// <summary>Device change complete.</summary>
        DeviceChangeComplete,

        /// <summary>Starting machine.</summary>
        StartingMachine,

        /// <summary>Starting blower.</summary>
        StartingBlower,

        /// <summary>Stop pressing start stop.</summary>
        StopPressingStartStop,

        /// <summary>Stop pressing start stop twice.</summary>
        StopPressingStartStopTwice,

        /// <summary>Complete start sequence.</summary>
        CompleteStartSequence,

        /// <summary>Transition to spont.</summary>
        TransitionToSpont,

        /// <summary>Transition to timed.</summary>
        TransitionToTimed,

        /// <summary>Transition to variable.</summary>
        TransitionToVariable,

        /// <summary>Max.</summary>
        Max
    }
}
