/*
 * Translates between text commands and 24-slot USB reports for a single hardware module on a
 * CAN-style bus, and supplies the module's descriptive properties. CreateCommands builds one
 * outgoing write report addressed from the PC to the child 2 address. DecodeUSBMsg accepts only
 * replies carrying those two addresses in the opposite slots and turns version or power-up replies
 * into pipe-terminated strings. The version request uses command byte 6, the same byte
 * DecodeUSBMsg matches for the version reply.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class ELTEVELGen1Child2MainPlugin : HardwarePlugin
    {        
        #region Constructor        
        /// <summary>
        /// Every property is assigned before Initialize is called, so all of them hold these values
        /// when it runs.
        /// </summary>
        public ELTEVELGen1Child2MainPlugin()
        {
            this.Name = "Child 2 Main (ELTEVELGen1)";
            this.Description = "ELTEVEL Gen1 Child 2 Main module";
            this.Version = "1.0.0";
            // PluginDetails refers back to this same instance.
            this.PluginDetails = this;
            this.ModuleName = "Child 2 Main (ELTEVELGen1)";
            this.Identifier = "8";
            this.PartNumber = 8;
            this.Filename = "";
            this.MaxChannels = 1;
            this.ChannelName = "NullChannel#";
            this.ServerDescriptor = "ELTEVEL Gen1";

            this.Initialize();
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Byte 1 is never checked. Bytes 4 and 5 must hold the PC address and then the child 2
        /// address, which is the reverse of the order CreateCommands writes. A report that passes
        /// the header check but carries any other command byte falls through to null.
        /// </summary>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            //Handle Messages
            if ((cmd.USBData[0] == 0x12) &&
            (cmd.USBData[2] == Command.LUISGEN1_CAN_PRIORITY) && (cmd.USBData[3] == Command.LUISGEN1_PGN) && (cmd.USBData[4] == Command.LUISGEN1_PC_ADDR) &&
            (cmd.USBData[5] == Command.LUISGEN1_CHILD2_ADDR))
            {
                if ((cmd.USBData[8] == 0x06))
                {
                    // If bytes 10 and 11 are 1 and 4, the result is "Version:Child 2 Main
                    // (ELTEVELGen1),N/A,Child2,1.4|". Each byte is written as a plain decimal
                    // number.
                    return "Version:Child 2 Main (ELTEVELGen1),N/A,Child2," +
                    Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";
                }
                else if (cmd.USBData[8] == Command.LUISGEN1_HWPOWEREDUP_COMMAND)
                {
                    return "PowerUp:Child 2 Main (ELTEVELGen1)" + "|";
                }
            }
            // Null is returned for any report this method does not recognise.
            return null;
        }

        /// <summary>
        /// cmd[0] selects the command kind, and cmd[1] holds comma-separated fields whose keyword
        /// sits at index 1. A null cmd, a single-element cmd or a cmd[1] with no comma throws
        /// inside the try and ends as null.
        /// </summary>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> command = new List<CommandStructure>();
            try
            {
                string[] cmdmsg = cmd[1].Split(',');


                //Parse Commands

                if (cmd[0] == "Data")
                {
                    // Data, GetData and DownloadFirmware produce no reports and return null rather
                    // than an empty list.
                    return null;
                }
                if (cmd[0] == "GetData")
                {
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    return null;
                }

                // Get Commands
                else if (cmd[0] == "GetInfoNoWait")
                {

                    if (cmdmsg[1] == "GetAllVersionData")
                    {
                        CommandStructure newcmd = new CommandStructure();
                        newcmd.Type = CommandType.WriteCommand;
                        // Only slots 0 to 15 are written, so slots 16 to 23 keep the array's
                        // default value of 0.
                        newcmd.USBData = new int[24];
                        newcmd.USBData[0] = 0x12;//Report ID
                        newcmd.USBData[1] = 241;
                        newcmd.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        newcmd.USBData[3] = Command.LUISGEN1_PGN;
                        newcmd.USBData[4] = Command.LUISGEN1_CHILD2_ADDR;
                        newcmd.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        newcmd.USBData[6] = 8;//ID
                        newcmd.USBData[7] = 2;//DLE
                        newcmd.USBData[8] = 6;//Command
                        // In the version request, slots 9 to 15 are filled with 0xFF, whereas the
                        // reset reports fill slots 10 to 15 with 0.
                        newcmd.USBData[9] = 0xFF;//Channel
                        newcmd.USBData[10] = 0xFF;
                        newcmd.USBData[11] = 0xFF;
                        newcmd.USBData[12] = 0xFF;
                        newcmd.USBData[13] = 0xFF;
                        newcmd.USBData[14] = 0xFF;
                        newcmd.USBData[15] = 0xFF;
                        command.Add(newcmd);
                        return command;
                    }
                }

                else if (cmd[0] == "Control")
                {
                    if (cmdmsg[1] == "Reset")
                    {
                        CommandStructure newcmd = new CommandStructure();
                        newcmd.Type = CommandType.WriteCommand;
                        newcmd.USBData = new int[24];
                        newcmd.USBData[0] = 0x12;//Report ID
                        newcmd.USBData[1] = 241;
                        newcmd.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        newcmd.USBData[3] = Command.LUISGEN1_PGN;
                        newcmd.USBData[4] = Command.LUISGEN1_CHILD2_ADDR;
                        newcmd.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        newcmd.USBData[6] = 8;//ID
                        newcmd.USBData[7] = 0x02;//DLE
                        // Soft and hard resets share this command byte and differ only in the
                        // sub-code in slot 9.
                        newcmd.USBData[8] = Command.LUISGEN1_RESET_COMMAND;//Command
                        newcmd.USBData[9] = Command.LUISGEN1_SOFTRESET_COMMAND;
                        newcmd.USBData[10] = 0;
                        newcmd.USBData[11] = 0;
                        newcmd.USBData[12] = 0;
                        newcmd.USBData[13] = 0;
                        newcmd.USBData[14] = 0;
                        newcmd.USBData[15] = 0;
                        command.Add(newcmd);
                        return command;
                    }
                    else if (cmdmsg[1] == "HardReset")
                    {
                        CommandStructure newcmd = new CommandStructure();
                        newcmd.Type = CommandType.WriteCommand;
                        newcmd.USBData = new int[24];
                        newcmd.USBData[0] = 0x12;//Report ID
                        newcmd.USBData[1] = 241;
                        newcmd.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        newcmd.USBData[3] = Command.LUISGEN1_PGN;
                        newcmd.USBData[4] = Command.LUISGEN1_CHILD2_ADDR;
                        newcmd.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        newcmd.USBData[6] = 8;//ID
                        newcmd.USBData[7] = 0x02;//DLE
                        newcmd.USBData[8] = Command.LUISGEN1_RESET_COMMAND;//Command
                        newcmd.USBData[9] = Command.LUISGEN1_HARDRESET_COMMAND;
                        newcmd.USBData[10] = 0;
                        newcmd.USBData[11] = 0;
                        newcmd.USBData[12] = 0;
                        newcmd.USBData[13] = 0;
                        newcmd.USBData[14] = 0;
                        newcmd.USBData[15] = 0;
                        command.Add(newcmd);
                        return command;

                    }
                    // A Control keyword other than Reset or HardReset yields null.
                    return null;
                }

                // Unknown command kinds also yield null. A GetInfoNoWait request whose keyword is
                // not GetAllVersionData leaves the chain and returns null here as well.
                return null;
            }
            catch (Exception)
            {
                // Any exception becomes null, so a caller cannot tell malformed input apart from
                // an unsupported command.
                return null;

            }
        }
        #endregion
    }
}
