namespace VallaTor
{
    /// <summary>
    /// Packet progress. It starts at None.
    /// </summary>
    public enum DataPacketStatus
    {
        None,
        InProcess,
        Transmitted
    }
}
