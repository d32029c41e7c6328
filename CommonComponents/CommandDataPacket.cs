using System;

namespace VallaTor
{
    /// <summary>
    /// One packet sent to the MCU. The buffer size is fixed, and Length gives how much of it is
    /// used.
    /// </summary>
    public class CommandDataPacket
    {
        /// <summary>
        /// Array of data for the command packet structure sent to the MCU. 
        /// </summary>
        public short[] Data;

        /// <summary>
        /// Actual length of the the Array of Data.  This may not always be the size of our buffer.
        /// </summary>
        public int Length = 0;

        public CommandDataPacket()
        {
            // 64 entries. Length must stay within 0 to 64.
            Data = new short[64];
        }
    }
}
