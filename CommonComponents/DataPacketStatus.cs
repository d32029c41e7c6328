namespace VallaTor
{
    /// <summary>
    /// Packet progress. It starts at None.
    /// The server's send queue calls None Queued.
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
