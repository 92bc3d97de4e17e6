namespace CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>
    /// Why a session packet was set aside.
    /// </summary>
    public enum SessionErrorStatus
    {
        /// <summary>The packet was read.</summary>
        None,

        /// <summary>The packet is too short or its checksum fails.</summary>
        InvalidSequenceNumber,

        /// <summary>The packet repeats the time stamp of the packet before it.</summary>
        DuplicateSessionStartTime
    }
}
