using System;
using System.Collections.Generic;

namespace VallaTor
{
    /// <summary>
    /// One queued command: its payload buffers, the packets split from it, and its send and
    /// response state.
    /// </summary>
    public class CommandStructure
    {
        public short[] Data = new short[8];
        public int[] USBData = new int[40];
        public short[] ChannelConfig = new short[16];
        public List<CommandDataPacket> CommandPackets = new List<CommandDataPacket>();
        public CommandType Type = CommandType.normal;
        public DataPacketStatus Status = DataPacketStatus.None;
        /// <summary>
        /// Set by the USB server once the command is packed into a frame; marked commands are then
        /// taken off its queue.
        /// </summary>
        public bool FlagForDispose = false;
        public bool WaitForResponse = false;
        public short ResponseOKValue = 0;
    }
}
