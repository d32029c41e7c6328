/*
 * Acts as the hardware plugin for a parent main module with five lamp-status channels. The
 * constructor fills in identity, channel and server metadata, then calls Initialize. DecodeUSBMsg
 * turns frames coming from the parent address into pipe-terminated text records: a version record
 * with five lamp bits, or a power-up notice. CreateCommands goes the other way, turning a text
 * request into a 24-element frame to send. Both methods use the same header bytes, with the two
 * address bytes swapped between outgoing and incoming frames.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class ELTEVELGen1MainPlugin : HardwarePlugin
    {
        public ELTEVELGen1MainPlugin()
        {
            Name = "Parent Main (ELTEVELGen1)";
            Description = "ELTEVEL Gen1 Parent Main module";
            Version = "1.0.0";
            // The plugin object serves as its own details object.
            PluginDetails = this;

            ModuleName = "Parent Main (ELTEVELGen1)";
            Identifier = "8";
            PartNumber = 8;
            Filename = "";

            // Five channels match the five lamp bits that DecodeUSBMsg unpacks, and ChannelName is
            // the prefix of the numbered names LampStatus#1 to LampStatus#5.
            MaxChannels = 5;
            ChannelName = "LampStatus#";

            ServerDescriptor = "ELTEVEL Gen1";
            SpecialFunction = "Main";

            // Runs after every assignment above, so Initialize sees the final values.
            Initialize();
        }

        /// <summary>
        /// Returns null for any frame that fails the header match, or that matches but carries a
        /// byte 8 value neither branch handles.
        /// </summary>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            // Byte 4 must hold the PC address and byte 5 the parent address, the reverse of the
            // frames CreateCommands builds, so only replies from the parent are decoded.
            if ((cmd.USBData[0] == 0x12) && (cmd.USBData[2] == Command.LUISGEN1_CAN_PRIORITY) && (cmd.USBData[3] == Command.LUISGEN1_PGN) && (cmd.USBData[4] == Command.LUISGEN1_PC_ADDR) && (cmd.USBData[5] == Command.LUISGEN1_PARENT_ADDR))
            {
                // 0x06 is the byte 8 value sent by the GetAllVersionData request, so this branch
                // decodes that request's reply and needs at least 14 entries in USBData.
                if (cmd.USBData[8] == 0x06)
                {
                    // The version is bytes 10 and 11 joined by a dot, so values 2 and 5 give
                    // "2.5".
                    string msg = "Version:Parent Main (ELTEVELGen1),N/A,Main," + Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";
                    // Byte 13 holds one lamp flag per bit, bit 0 for lamp 1 up to bit 4 for lamp
                    // 5. For example, 0x13 (binary 10011) gives lamps 1, 2 and 5 as 1, and lamps 3
                    // and 4 as 0; bits 5 to 7 are ignored.
                    msg += "Data:Parent Main (ELTEVELGen1),LampStatus#1," + Convert.ToString(cmd.USBData[13] & 0x01) + "|";
                    msg += "Data:Parent Main (ELTEVELGen1),LampStatus#2," + Convert.ToString((cmd.USBData[13] >> 1) & 0x01) + "|";
                    msg += "Data:Parent Main (ELTEVELGen1),LampStatus#3," + Convert.ToString((cmd.USBData[13] >> 2) & 0x01) + "|";
                    msg += "Data:Parent Main (ELTEVELGen1),LampStatus#4," + Convert.ToString((cmd.USBData[13] >> 3) & 0x01) + "|";
                    msg += "Data:Parent Main (ELTEVELGen1),LampStatus#5," + Convert.ToString((cmd.USBData[13] >> 4) & 0x01) + "|";
                    

                    // Every record ends in "|", so the caller can split the string into separate
                    // records.
                    return msg;
                }
                else if (cmd.USBData[8] == Command.LUISGEN1_HWPOWEREDUP_COMMAND)
                {
                    return "PowerUp:Parent Main (ELTEVELGen1)" + "|";
                }
            }
            
            return null;
        }

        // *** convert the name (command) into the proper commands that the module can recognise
        // *** this is for the backend processing of the CONTROLTO requests
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            // A null return means nothing is to be sent, both for requests that need no frame and
            // for malformed ones.
            List<CommandStructure> comnds = new List<CommandStructure>();
            // Malformed input is caught below and turned into null. This covers fewer than two
            // entries in cmd, or a cmd[1] with no comma, which makes formatmsg[1] out of range.
            try
            {
                // *** into the correct message format
                // Index 1 of the comma-split second argument holds the request name, so cmd[1]
                // must have at least two comma fields.
                string[] formatmsg = cmd[1].Split(new char[] { ',' });

                if (cmd[0] == "Data")
                {
                    // nothing to go out, all inputs
                    return null;
                }
                else if (cmd[0] == "GetData")
                {
                    // nothing to go out, all inputs
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    // no support for this
                    return null;
                }
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // Builds the single request whose reply the 0x06 branch of DecodeUSBMsg
                    // decodes.
                    if (formatmsg[1] == "GetAllVersionData")
                    {
                        CommandStructure c = new CommandStructure();
                        c.Type = CommandType.SENDBOARDANDGETREPLY;
                        // Only entries 0 to 15 are set; entries 16 to 23 keep the default 0.
                        c.USBData = new int[24]; // data for this message

                        c.USBData[0] = 0x12;
                        c.USBData[1] = 0xF1;
                        c.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        c.USBData[3] = Command.LUISGEN1_PGN;
                        // The parent address comes before the PC address here; replies carry them
                        // in the opposite order.
                        c.USBData[4] = Command.LUISGEN1_PARENT_ADDR;
                        c.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        c.USBData[6] = 0x08; // Element Type					
                        c.USBData[7] = 2; // Command Type
                        c.USBData[8] = 0x06; // All Data Config Commands 
                        // Bytes 9 to 15 are filled with 0xFF in this request, whereas the reset
                        // frames below zero them.
                        c.USBData[9] = 0xFF;
                        c.USBData[10] = 0xFF;
                        c.USBData[11] = 0xFF; 
                        c.USBData[12] = 0xFF;
                        c.USBData[13] = 0xFF;
                        c.USBData[14] = 0xFF;						
                        c.USBData[15] = 0xFF;						

                        comnds.Add(c);

                        return comnds;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    // Reset and HardReset build the same frame except for byte 9.
                    if (formatmsg[1] == "Reset")
                    {
                        CommandStructure c = new CommandStructure();
                        c.Type = CommandType.SENDBOARDANDGETREPLY;
                        c.USBData = new int[24]; // data for this message

                        // send reset byte - need to keep the NetPack header
                        c.USBData[0] = 0x12;
                        c.USBData[1] = 0xF1;
                        c.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        c.USBData[3] = Command.LUISGEN1_PGN;
                        c.USBData[4] = Command.LUISGEN1_PARENT_ADDR;
                        c.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        c.USBData[6] = 0x08; // Element Type					
                        c.USBData[7] = 2; // Command Type
                        c.USBData[8] = Command.LUISGEN1_RESET_COMMAND; // Control Command Byte
                        c.USBData[9] = Command.LUISGEN1_SOFTRESET_COMMAND; // board reset
                        c.USBData[10] = 0;
                        c.USBData[11] = 0;
                        c.USBData[12] = 0;
                        c.USBData[13] = 0;
                        c.USBData[14] = 0;
                        c.USBData[15] = 0;

                        comnds.Add(c);

                        return comnds;
                    }
                    else if (formatmsg[1] == "HardReset")
                    {
                        CommandStructure c = new CommandStructure();
                        c.Type = CommandType.SENDBOARDANDGETREPLY;
                        c.USBData = new int[24]; // data for this message

                        // send reset byte - need to keep the NetPack header
                        c.USBData[0] = 0x12;
                        c.USBData[1] = 0xF1;
                        c.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        c.USBData[3] = Command.LUISGEN1_PGN;
                        c.USBData[4] = Command.LUISGEN1_PARENT_ADDR;
                        c.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        c.USBData[6] = 0x08; // Element Type					
                        c.USBData[7] = 2; // Command Type
                        c.USBData[8] = Command.LUISGEN1_RESET_COMMAND; // Control Command Byte
                        c.USBData[9] = Command.LUISGEN1_HARDRESET_COMMAND; // board reset
                        c.USBData[10] = 0;
                        c.USBData[11] = 0;
                        c.USBData[12] = 0;
                        c.USBData[13] = 0;
                        c.USBData[14] = 0;
                        c.USBData[15] = 0;

                        comnds.Add(c);

                        return comnds;
                    }					
					else
					{
                        // Any Control name other than the two resets produces no frame.
                        return null;
					}
                }
                else
                {
                    // A first field not listed above produces no frame.
                    return null;
                }

                // Reached only when a GetInfoNoWait request names something other than
                // GetAllVersionData.
                return null;
            }
            catch (Exception)
            {
                // Every exception in building a frame gives null, just like an unknown request.
                return null;
            }
        }
    }
}
