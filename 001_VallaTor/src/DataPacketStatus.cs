namespace VallaTor
{
    /// <summary>
    /// Packet progress. It starts at None, which the server's send queue calls Queued.
    /// </summary>
    public enum DataPacketStatus
    {
        None,
        InProcess,
        Transmitted,
        Queued = None,
        Sent = InProcess,
        Polled = Transmitted
    }
}
