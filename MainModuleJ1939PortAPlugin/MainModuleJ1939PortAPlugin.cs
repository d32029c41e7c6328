/*
 * Turns text commands into fixed-layout short arrays for a J1939 CAN module on one port. The
 * constructor assigns the identity and connection properties inherited from HardwarePlugin, then
 * calls Initialize. CreateCommands splits the second argument on commas, picks a layout by the
 * first argument, and returns a one-item list, or null for an unknown command name. Baud, PGN and
 * per-PGN settings go in sixteen ChannelConfig slots tagged Setup; the list and broadcast commands
 * fill eight Data slots and set no Type.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class MainModuleJ1939PortAPlugin:HardwarePlugin
    {
        public MainModuleJ1939PortAPlugin()
        {
            Name = "MainModuleJ1939PortAPlugin";
            Description = "J1939 Plugin for Port A on Main Module";
            Version = "2.0.0";
            PluginDetails = this;
            Type = PluginType.HardwarePlugin;
            ModuleName = "MainModuleJ1939PortAPlugin";
            Identifier = "1";
            PartNumber = 16;
            Filename = "MA0.bin";
            MaxChannels = 0;
            ChannelName = "";
            ServerPipename = "VallaTor_#1";
            Baud = "250k";
            // Called after every property is assigned, so Initialize sees the final values of all
            // of them.
            Initialize();
        }

        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> cmds = new List<CommandStructure>();
            CommandStructure c;

            // cmd needs at least two entries because cmd[1] is split for every command, even those
            // that ignore the fields. temp[0] is never read.
            string[] temp = cmd[1].Split(',');

            if (cmd[0] == "CANConfig")
            {
                // On a little-endian host BitConverter puts the low byte first, so slots 3 to 6
                // read the low four bytes high-first; for example, 65262 (0xFEEE) gives 0, 0,
                // 0xFE, 0xEE. Any bytes above the fourth are dropped.
                byte[] pgnBytes = BitConverter.GetBytes(Convert.ToUInt64(temp[1])); //PGN
                byte[] addressBytes = BitConverter.GetBytes(Convert.ToUInt64(temp[2])); //Destination Address

                c = new CommandStructure();
                c.ChannelConfig = new short[16];
                c.ChannelConfig[0] = Command.ELTEVEL_CATEGORY;
                c.ChannelConfig[1] = Command.CAN_DATALINK_CMD;
                c.ChannelConfig[2] = Command.ADD_PGN_TO_LIST;
                c.ChannelConfig[3] = pgnBytes[3]; //PGN
                c.ChannelConfig[4] = pgnBytes[2]; //PGN
                c.ChannelConfig[5] = pgnBytes[1]; //PGN
                c.ChannelConfig[6] = pgnBytes[0]; //PGN
                // Only the low two address bytes are sent, high byte first; for example, 300
                // (0x012C) gives 1 and 44.
                c.ChannelConfig[7] = addressBytes[1]; //Destination Address
                c.ChannelConfig[8] = addressBytes[0]; //Destination Address
                // Parsed as Int16, so a value outside -32768..32767 throws OverflowException.
                c.ChannelConfig[9] = Convert.ToInt16(temp[3]);
                c.ChannelConfig[10] = Convert.ToInt16(temp[4]);
                // Unused trailing slots are padded with 255.
                c.ChannelConfig[11] = 255;
                c.ChannelConfig[12] = 255;
                c.ChannelConfig[13] = 255;
                c.ChannelConfig[14] = 255;
                c.ChannelConfig[15] = 255;
                c.Type = CommandType.Setup;
                cmds.Add(c);
                return cmds;
            }
            else if (cmd[0] == "Data")
            {
                byte[] pgnBytes = BitConverter.GetBytes(Convert.ToUInt64(temp[1])); //PGN
                c = new CommandStructure();
                c.ChannelConfig = new short[16];
                c.ChannelConfig[0] = Command.ELTEVEL_CATEGORY;
                c.ChannelConfig[1] = Command.CAN_DATALINK_CMD;
                c.ChannelConfig[2] = Command.UPDATE_CAN_DATA;
                c.ChannelConfig[3] = pgnBytes[3]; //PGN
                c.ChannelConfig[4] = pgnBytes[2]; //PGN
                c.ChannelConfig[5] = pgnBytes[1]; //PGN
                c.ChannelConfig[6] = pgnBytes[0]; //PGN
                // Eight data values come from temp[2] to temp[9], so the argument must hold at
                // least ten comma-separated fields or an IndexOutOfRangeException is thrown.
                c.ChannelConfig[7] = Convert.ToInt16(temp[2]);
                c.ChannelConfig[8] = Convert.ToInt16(temp[3]);
                c.ChannelConfig[9] = Convert.ToInt16(temp[4]);
                c.ChannelConfig[10] = Convert.ToInt16(temp[5]);
                c.ChannelConfig[11] = Convert.ToInt16(temp[6]);
                c.ChannelConfig[12] = Convert.ToInt16(temp[7]);
                c.ChannelConfig[13] = Convert.ToInt16(temp[8]);
                c.ChannelConfig[14] = Convert.ToInt16(temp[9]);
                c.ChannelConfig[15] = 255;
                c.Type = CommandType.Setup;
                cmds.Add(c);
                return cmds;
            }
            else if (cmd[0] == "ClearList")
            {
                // This layout uses the eight-slot Data array rather than ChannelConfig and leaves
                // Type at its default. The fourth slot selects the broadcast action; here it
                // clears the list.
                c = new CommandStructure();
                c.Data = new short[8];
                c.Data[0] = Command.ELTEVEL_CATEGORY;
                c.Data[1] = Command.CAN_DATALINK_CMD;
                c.Data[2] = Command.BROADCAST_CMD;
                c.Data[3] = Command.CLEAR_LIST;
                c.Data[4] = 255;
                c.Data[5] = 255;
                c.Data[6] = 255;
                c.Data[7] = 255;
                cmds.Add(c);
                return cmds;
            }
            else if(cmd[0] == "StartBroadcast")
            {
                // Same layout as ClearList; only the action slot differs.
                c = new CommandStructure();
                c.Data = new short[8];
                c.Data[0] = Command.ELTEVEL_CATEGORY;
                c.Data[1] = Command.CAN_DATALINK_CMD;
                c.Data[2] = Command.BROADCAST_CMD;
                c.Data[3] = Command.START_BROADCAST;
                c.Data[4] = 255;
                c.Data[5] = 255;
                c.Data[6] = 255;
                c.Data[7] = 255;
                cmds.Add(c);
                return cmds;
            }
            else if(cmd[0] == "SetBusSpeed")
            {
            
                c = new CommandStructure();
                c.ChannelConfig = new short[16];

                byte[] rateBytes;
                // Only the exact text "500k" selects 500000; anything else, including a typo,
                // falls back to 250000.
                if (temp[1] == "500k")
                    rateBytes = BitConverter.GetBytes(500000u);

                else
                    rateBytes = BitConverter.GetBytes(250000u);
                

                c.ChannelConfig[0] = Command.ELTEVEL_CATEGORY;
                c.ChannelConfig[1] = Command.CAN_DATALINK_CMD;                
                c.ChannelConfig[2] = Command.SET_BAUD_RATE;//SetBaudRate command

                // The rate is written high byte first; for example, 250000 (0x0003D090) gives
                // 0x00, 0x03, 0xD0, 0x90.
                c.ChannelConfig[3] = rateBytes[3];
                c.ChannelConfig[4] = rateBytes[2];
                c.ChannelConfig[5] = rateBytes[1];
                c.ChannelConfig[6] = rateBytes[0];
                c.ChannelConfig[7] = 255;
                c.ChannelConfig[8] = 255;
                c.ChannelConfig[9] = 255;
                c.ChannelConfig[10] = 255;
                c.ChannelConfig[11] = 255;
                c.ChannelConfig[12] = 255;
                c.ChannelConfig[13] = 255;
                c.ChannelConfig[14] = 255;
                c.ChannelConfig[15] = 255;
                c.Type = CommandType.Setup;
                cmds.Add(c);
                return cmds;
            }

            // An unrecognised command name returns null, not an empty list, so callers must check
            // for it.
            return null;
        }
    }
}
