/*
 * Translates text commands into USB packet commands for a child analog output module, after the
 * constructor fills in the plugin's descriptive properties and calls Initialize. CreateCommands
 * treats cmd[0] as the verb and cmd[1] as a comma-separated parameter list whose second entry
 * names the output, optionally followed by '#' and a channel number. Only the "Data" verb builds a
 * command; every other verb, and any parse failure, returns null.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class ELTEVELGen1Child1AnalogOutput : HardwarePlugin
    {
        public ELTEVELGen1Child1AnalogOutput()
        {
            Name = "Child 1 Analog Output (ELTEVELGen1)";
            Description = "ELTEVEL Gen1 Child 1 Analog Output Module";
            Version = "1.0.0";
            PluginDetails = this;
            ModuleName = "Child 1 Analog Output (ELTEVELGen1)";
            Identifier = "9";
            PartNumber = 0;
            Filename = "";
            MaxChannels = 32;
            ChannelName = "Analog Output#";
            ServerDescriptor = "ELTEVEL Gen1";
            Initialize();
        }

        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> commands = new List<CommandStructure>();

            try
            {
                string[] cmdParams, modChannel;
                byte ch;
                
                // cmd needs at least two entries and cmd[1] at least two comma-separated fields,
                // or indexing throws and the catch returns null.
                cmdParams = cmd[1].Split(',');
                modChannel = cmdParams[1].Split('#');
                // An empty second field means no output was named, so nothing is sent.
                if (cmdParams[1] == "") //param2 blank
                    return null;
                // Without a '#' the channel defaults to 0; "Analog Output#5" gives channel 5,
                // while a non-numeric value or one above 255 throws and ends in null.
                ch = 0;
                if (modChannel.Length > 1)
                    ch = Convert.ToByte(modChannel[1]);

                if (cmd[0] == "Data")
                {
                    // The third field is split into high and low bytes, for example 1000 gives
                    // levelHigh 3 and levelLow 232.
                    short levelHigh = Convert.ToInt16(Convert.ToInt32(cmdParams[2]) / 256);
                    short levelLow = Convert.ToInt16(Convert.ToInt32(cmdParams[2]) & 255);
                    CommandStructure CmdData = new CommandStructure();
                    CmdData.Type = CommandType.SEND_USB_CMD;
                    // Only the first 16 of the 24 slots are assigned below, so slots 16 to 23 keep
                    // their default of zero.
                    CmdData.USBData = new int[0x18];
                    CmdData.USBData[0] = 0x12;
                    CmdData.USBData[1] = 0xF8;
                    CmdData.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                    CmdData.USBData[3] = Command.LUISGEN1_PGN;
                    CmdData.USBData[4] = Command.LUISGEN1_CHILD1_ADDR;
                    CmdData.USBData[5] = Command.LUISGEN1_PC_ADDR;
                    CmdData.USBData[6] = 0x8;
                    CmdData.USBData[7] = 0x2;
                    CmdData.USBData[8] = Command.LUISGEN1_DAC_COMMAND;
                    CmdData.USBData[9] = ch;
                    CmdData.USBData[10] = levelHigh;
                    CmdData.USBData[11] = levelLow;
                    CmdData.USBData[12] = 0x1;
                    CmdData.USBData[13] = 0x0;
                    CmdData.USBData[14] = 0x0;
                    CmdData.USBData[15] = 0x0;
                    commands.Add(CmdData);
                    return commands;
                }

                // Every other verb, matched here or not, produces no commands.
                switch (cmd[0])
                {
                    case "GetData":
                        return null;
                    case "DownloadFirmware":
                        return null;
                    case "GetInfo":
                        if (cmdParams[1] == "GetAllVersionData")
                        {
                            return null;
                        }
                        break;
                    case "Control":
                        if (cmdParams[1] == "Reset")
                        {
                            return null;
                        }
                        break;
                }
                return null;
            }
            catch (Exception)
            {
                // Any exception here leads to null, not an empty list.
                return null;
            }
        }
    }
}
