/*
 * Acts as the hardware plugin for a single-channel sidecar main module. The constructor fills
 * fixed identity fields and then calls Initialize. CreateCommands takes a verb in cmd[0] and a
 * comma-separated argument string in cmd[1] and builds 24-slot USB frames from them. DecodeUSBMsg
 * turns a reply frame back into a pipe-terminated version string. Outgoing frames put the sidecar
 * address in slot 4 and the PC address in slot 5, and DecodeUSBMsg accepts only frames with those
 * two swapped. Only a version query and the soft and hard resets produce frames; every other input
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace VallaTor
{
    public class ELTEVELGen1SidecarMain : HardwarePlugin
    {
        public ELTEVELGen1SidecarMain()
        {
            Name = "Sidecar Main (ELTEVELGen1)";
            Description = "ELTEVEL Gen1 Sidecar Main module";
            Version = "1.0.0";
            PluginDetails = this;

            ModuleName = "Sidecar Main (ELTEVELGen1)";
            // Identifier and PartNumber hold the same number, once as a string and once as an int.
            Identifier = "8";
            PartNumber = 8;
            Filename = "";
            MaxChannels = 1;
            ChannelName = "NullChannel#";
            ServerDescriptor = "ELTEVEL Gen1";

            // Initialize is called only after every identity field above has been assigned.
            Initialize();
        }



        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            // Slot 0 must be 18, which is the 0x12 that CreateCommands writes there, and slot 1 is
            // not checked. Slots 4 and 5 are the reverse of outgoing frames, so a request echoed
            // back unchanged does not match.
            if (cmd.USBData[0] == 18 && cmd.USBData[2] == Command.LUISGEN1_CAN_PRIORITY && cmd.USBData[3] == Command.LUISGEN1_PGN && cmd.USBData[4] == Command.LUISGEN1_PC_ADDR && cmd.USBData[5] == Command.LUISGEN1_SIDECAR_ADDR)
            {
                // Slot 8 holds the same code 6 that the version request sends, so the reply is
                // paired with its request by this code; any other code falls through to null.
                if (cmd.USBData[8] == 6)
                {
                    // Version response
                    return "Version:Sidecar Main (ELTEVELGen1),N/A,Sidecar," + Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";
                    // The two bytes become major.minor in decimal, so 2 and 10 give
                    // "Version:Sidecar Main (ELTEVELGen1),N/A,Sidecar,2.10|".
                }
            }
            // Frames with another header, and matching frames with any code other than 6, decode
            // to null.
            return null;
        }

        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            // At most one frame is ever added, so a non-null result always holds exactly one
            // command.
            List<CommandStructure> MsgToSend = new List<CommandStructure>();
            // A missing cmd[1] or an action with no comma throws an index error here, and the
            // catch turns it into null.
            try
            {
                CommandStructure Tx_Msg;
                // The second field must hold a comma, because the action name is taken from
                // cmdParams[1].
                string[] cmdParams = cmd[1].Split(',');

                // The split above runs before this check, so even Data, GetData and
                // DownloadFirmware need a cmd[1] to avoid the catch path.
                if (cmd[0] == "Data")
                {
                    return null;
                }
                else if (cmd[0] == "GetData")
                {
                    // not required for Sidecar Main module.
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    // not required for Sidecar Main module.
                    return null;
                }
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // For cmd = {"GetInfoNoWait", "x,GetAllVersionData"}, cmdParams is {"x",
                    // "GetAllVersionData"} and this branch matches. Any other action falls to the
                    // final return null.
                    if (cmdParams[1] == "GetAllVersionData")
                    {
                        Tx_Msg = new CommandStructure();

                        Tx_Msg.Type = CommandType.Info_Command;
                        // Only slots 0 to 15 are set; slots 16 to 23 keep the default 0.
                        Tx_Msg.USBData = new int[24];
                        Tx_Msg.USBData[0] = 0x12;
                        Tx_Msg.USBData[1] = 0xf1;
                        Tx_Msg.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        Tx_Msg.USBData[3] = Command.LUISGEN1_PGN;
                        Tx_Msg.USBData[4] = Command.LUISGEN1_SIDECAR_ADDR;
                        Tx_Msg.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        // Slots 6 and 7 hold the same 0x08 and 0x02 in all three frames this
                        // method builds.
                        Tx_Msg.USBData[6] = 0x08;
                        Tx_Msg.USBData[7] = 0x02;
                        Tx_Msg.USBData[8] = 0x06; // Get FW Version
                        // The unused data slots of the version request are filled with 0xff, while
                        // both reset frames fill them with 0x00.
                        Tx_Msg.USBData[9] = 0xff;
                        Tx_Msg.USBData[10] = 0xff;
                        Tx_Msg.USBData[11] = 0xff;
                        Tx_Msg.USBData[12] = 0xff;
                        Tx_Msg.USBData[13] = 0xff;
                        Tx_Msg.USBData[14] = 0xff;
                        Tx_Msg.USBData[15] = 0xff;

                        MsgToSend.Add(Tx_Msg);

                        return MsgToSend;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (cmdParams[1] == "Reset")
                    {
                        Tx_Msg = new CommandStructure();

                        Tx_Msg.Type = CommandType.Info_Command;
                        Tx_Msg.USBData = new int[24];
                        Tx_Msg.USBData[0] = 0x12;
                        Tx_Msg.USBData[1] = 0xf1;
                        Tx_Msg.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        Tx_Msg.USBData[3] = Command.LUISGEN1_PGN;
                        Tx_Msg.USBData[4] = Command.LUISGEN1_SIDECAR_ADDR;
                        Tx_Msg.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        Tx_Msg.USBData[6] = 0x08;
                        Tx_Msg.USBData[7] = 0x02;
                        // Soft and hard reset share this slot 8 code and differ only in slot 9.
                        Tx_Msg.USBData[8] = Command.LUISGEN1_RESET_COMMAND; // Set Reset
                        Tx_Msg.USBData[9] = Command.LUISGEN1_SOFTRESET_COMMAND;
                        Tx_Msg.USBData[10] = 0x00;
                        Tx_Msg.USBData[11] = 0x00;
                        Tx_Msg.USBData[12] = 0x00;
                        Tx_Msg.USBData[13] = 0x00;
                        Tx_Msg.USBData[14] = 0x00;
                        Tx_Msg.USBData[15] = 0x00;

                        MsgToSend.Add(Tx_Msg);

                        return MsgToSend;
                    }
                    else if (cmdParams[1] == "HardReset")
                    {
                        Tx_Msg = new CommandStructure();

                        Tx_Msg.Type = CommandType.Info_Command;
                        Tx_Msg.USBData = new int[24];
                        Tx_Msg.USBData[0] = 0x12;
                        Tx_Msg.USBData[1] = 0xf1;
                        Tx_Msg.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        Tx_Msg.USBData[3] = Command.LUISGEN1_PGN;
                        Tx_Msg.USBData[4] = Command.LUISGEN1_SIDECAR_ADDR;
                        Tx_Msg.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        Tx_Msg.USBData[6] = 0x08;
                        Tx_Msg.USBData[7] = 0x02;
                        Tx_Msg.USBData[8] = Command.LUISGEN1_RESET_COMMAND; // Set Hard Reset
                        Tx_Msg.USBData[9] = Command.LUISGEN1_HARDRESET_COMMAND;
                        Tx_Msg.USBData[10] = 0x00;
                        Tx_Msg.USBData[11] = 0x00;
                        Tx_Msg.USBData[12] = 0x00;
                        Tx_Msg.USBData[13] = 0x00;
                        Tx_Msg.USBData[14] = 0x00;
                        Tx_Msg.USBData[15] = 0x00;

                        MsgToSend.Add(Tx_Msg);

                        return MsgToSend;
                    }
                    // A Control verb with an unrecognized action builds nothing.
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            // Reached by GetInfoNoWait with an action other than GetAllVersionData, and by any
            // verb not listed above.
            return null;

        }
    }
}
