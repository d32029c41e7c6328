/*
 * Keeps the on/off state of 32 switches as four bit-packed bytes and turns text commands into USB
 * unicast packets that carry that whole state. CreateCommands splits cmd[1] on commas and reads a
 * switch number after the '#' in the second field. On "Data" it changes one bit and builds a
 * 24-int packet holding all four bytes; on "Control" with "Reset" it clears every bit and sends
 * the same packet. The bytes persist across calls on the same instance, so each packet reflects
 * every earlier change. Other commands, and any exception, return null.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class ELTEVELGen1Child1RelayPlugin : HardwarePlugin
    {
        /// <summary>
        /// Shadow copy of the module's switches, one bit per switch, with bit 0 as the lowest
        /// number in each range. All four bytes are sent every time, so a change to one switch
        /// resends every other switch's last state.
        /// </summary>
        byte switches25To32 = 0;
        byte switches17To24 = 0;
        byte switches9To16 = 0;
        byte switches1To8 = 0;
       
        public ELTEVELGen1Child1RelayPlugin()
        {
            Name = "Child 1 Switch (ELTEVELGen1)";
            Description = "ELTEVEL Gen1 Child 1 switch module";
            Version = "1.0.0";
            PluginDetails = this;
            ModuleName = "Child 1 Switch (ELTEVELGen1)";
            Identifier = "8";
            PartNumber = 8;
            Filename = "";
            MaxChannels = 32;
            ChannelName = "Switch#";
            ServerDescriptor = "ELTEVEL Gen1";
            Initialize();
        }

        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> structure = new List<CommandStructure>();
            try
            {
                // Field 1 of cmd[1] holds the channel name and number, such as "Switch#10", and
                // field 2 the requested state. A missing field throws, which the catch below turns
                // into null.
                string[] commandinfo = cmd[1].Split(',');
                string[] channelInfo = commandinfo[1].Split('#'); // in this case is the switch's number
                bool sw;
                if (commandinfo[1] == "") return null;
                // With no '#' in field 1, swnumber stays 0. A "Data" command then takes the first
                // branch, where a shift by -1 leaves no bit in the byte, so nothing changes. A
                // number over 255 or non-numeric text makes ToByte throw.
                byte swnumber = 0;
                if(channelInfo.Length > 1)
                    swnumber = Convert.ToByte(channelInfo[1]);

                if (cmd[0] == "Data")
                {
                    byte sw_val = 1;
                    // Switch numbers 1-8 go to switches1To8 (byte 12) and so on up to 25-32 in
                    // switches25To32 (byte 9). For example, switch 10 sets bit 1 (0x02) of
                    // switches9To16.
                    if (swnumber <= 8)
                    {
                        // Example: switch 3 gives 1 << 2 = 0x04.
                        sw_val = (byte)(sw_val << (swnumber - 1));
                        // Any value of 1 or more turns the switch on, and 0 or a negative value
                        // turns it off. Non-numeric text throws before any bit changes.
                        sw = Convert.ToInt16(commandinfo[2]) >= 1 ? true : false;
                        // Clearing ANDs with the inverted mask. For switch 3, ~0x04 keeps every
                        // bit except bit 2.
                        if (sw) switches1To8 |= sw_val; else switches1To8 = ((byte)(switches1To8 & ~(sw_val)));
                    }
                    else if (swnumber > 8 && swnumber <= 16)
                    {
                        sw_val = (byte)(sw_val << ((swnumber - 9)));
                        sw = Convert.ToInt16(commandinfo[2]) >= 1 ? true : false;
                        if (sw) switches9To16 |= sw_val; else switches9To16 = ((byte)(switches9To16 & ~(sw_val)));
                    }
                    else if (swnumber > 16 && swnumber <= 24)
                    {
                        sw_val = (byte)(sw_val << ((swnumber - 17)));
                        sw = Convert.ToInt16(commandinfo[2]) >= 1 ? true : false;
                        if (sw) switches17To24 |= sw_val; else switches17To24 = ((byte)(switches17To24 & ~(sw_val)));
                    }
                    else if (swnumber > 24 && swnumber <= 32)
                    {
                        sw_val = (byte)(sw_val << ((swnumber - 25)));
                        sw = Convert.ToInt16(commandinfo[2]) >= 1 ? true : false;
                        if (sw) switches25To32 |= sw_val; else switches25To32 = ((byte)(switches25To32 & ~(sw_val)));
                    }

                    // A switch number above 32 matches no branch, so the packet still goes out
                    // with the state unchanged.
                    CommandStructure command = new CommandStructure();
                    command.Type = CommandType.TYPE_USB_UNICAST;
                    command.USBData = new int[24];
                    command.USBData[0] = 18; //command length 
                    command.USBData[1] = 244;
                    command.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                    command.USBData[3] = Command.LUISGEN1_PGN;
                    command.USBData[4] = Command.LUISGEN1_CHILD1_ADDR;    //Multi Switch
                    command.USBData[5] = Command.LUISGEN1_PC_ADDR;
                    command.USBData[6] = 8;    //Device type 8:Multi Switch
                    command.USBData[7] = 2;    //Test
                    command.USBData[8] = Command.LUISGEN1_SWITCH_COMMAND;

                    command.USBData[9] = switches25To32;
                    command.USBData[10] = switches17To24;
                    command.USBData[11] = switches9To16;
                    command.USBData[12] = switches1To8;

                    // The remaining ints up to index 23 keep their default of 0.
                    command.USBData[13] = 0x00;
                    command.USBData[14] = 0x00;
                    command.USBData[15] = 0x00;    //USB_SetSwitch_End

                    structure.Add(command);

                    return structure;
                }
                else if (cmd[0] == "GetData")
                {
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    return null;
                }
                else if (cmd[0] == "GetInfo")
                {
                    if (commandinfo[1] == "GetAllVersionData")
                    {
                        return null;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (commandinfo[1] == "Reset")
                    {
                        // The state is cleared before the packet is built, so bytes 9 to 12 all go
                        // out as 0 and later "Data" commands start from all-off.
                        switches25To32 = 0;
                        switches17To24 = 0;
                        switches9To16 = 0;
                        switches1To8 = 0;
                        CommandStructure command = new CommandStructure();
                        command.Type = CommandType.TYPE_USB_UNICAST;
                        command.USBData = new int[24];
                        command.USBData[0] = 18; //command length 
                        command.USBData[1] = 244;
                        command.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        command.USBData[3] = Command.LUISGEN1_PGN;
                        command.USBData[4] = Command.LUISGEN1_CHILD1_ADDR;    //Multi Switch
                        command.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        command.USBData[6] = 8;    //Device type 8:Multi Switch
                        command.USBData[7] = 2;    //Test
                        command.USBData[8] = Command.LUISGEN1_SWITCH_COMMAND;

                        command.USBData[9] = switches25To32;
                        command.USBData[10] = switches17To24;
                        command.USBData[11] = switches9To16;
                        command.USBData[12] = switches1To8;

                        command.USBData[13] = 0x00;
                        command.USBData[14] = 0x00;
                        command.USBData[15] = 0x00;    //USB_SetSwitch_End

                        structure.Add(command);

                        return structure;

                    }
                }

                // Reached for "Control" other than "Reset", for any GetInfo request, and for
                // unknown command names.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
