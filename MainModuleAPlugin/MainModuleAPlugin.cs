/*
 * Describes the main module hardware to the plugin host and translates between text requests and
 * eight-slot command frames. The constructor fills in identity and channel settings and then calls
 * Initialize. CreateCommands turns a request pair such as {"Data", "x,Switched VBATT Relay#2,1"}
 * into one frame. Firmware download is the exception and is handed to CreateFirmwarePackets.
 * DecodeUSBMsg goes the other way: it matches the first two bytes of a received message and
 * returns either a pipe-terminated text reply or a packet acknowledgement string. Channel 0 is
 * named "VBATT Relay#1" in both directions, and other channels use the ChannelName prefix plus
 * their number.
 */
namespace VallaTor
{
    using System;
    using System.Collections.Generic;

    public class MainModuleAPlugin : HardwarePlugin
    {
        public MainModuleAPlugin()
            : base()
        {
            Name = "MainModuleAPlugin";
            Description = "Main Module version A";
            Version = "2.0.0";

            // PluginDetails points back at this same instance, so the host reads these details
            // from the plugin itself.
            PluginDetails = this;

            // Set Hardware Specific Data
            ModuleName = "Main Module";
            Identifier = "1";
            PartNumber = 16;
            // Filename is passed to the firmware packet builder in CreateCommands, so a download
            // reads this image.
            Filename = "MA0.bin";

            MaxChannels = 4;
            // DecodeUSBMsg puts this prefix before the channel number for every channel other than
            // 0.
            ChannelName = "Switched VBATT Relay#";

            // Set Channel Assignments
            AddChannelAssignmentName("VBATT Relay#1", 1);

            // Initialize - must call to finish setup
            Initialize();
        }

        /// <summary>
        /// Returns null when no branch matches, so callers can tell an unrecognised message from a
        /// decoded one; text replies end in '|', acknowledgements do not.
        /// </summary>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            string strTemp;
            string strChannel;

            // Get Firmware Build Status
            if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 242) && (cmd.USBData[3] <= 31) && (cmd.USBData[3] >= 16))
            {
                // Byte 3 must lie between 16 and 31. Bytes 4 and 5 form a big-endian number, e.g.
                // 0x01 and 0x2C give 1*256+44 = 300. Bytes 6 and 7 are joined with a dot, e.g. 2
                // and 5 become "2.5".
                strTemp = "Version:MainModule," + Convert.ToString(cmd.USBData[3]) + "," + Convert.ToString((cmd.USBData[4] * 256) + cmd.USBData[5]) + "," + Convert.ToString(cmd.USBData[6]) + "." + Convert.ToString(cmd.USBData[7]);
                return strTemp + "|";
            }

            // Get Data
            else if ((cmd.USBData[0] == 31) && (cmd.USBData[1] == 251))
            {
                strChannel = "";
                // Channel 0 maps back to the name that CreateCommands turns into channel 0; any
                // other value, e.g. 3, gives "Switched VBATT Relay#3", and byte 3 is printed as
                // the state.
                if (cmd.USBData[2] == 0)
                    strChannel = "VBATT Relay#1";
                else
                    strChannel = "Switched VBATT Relay#" + Convert.ToString(cmd.USBData[2]);

                strTemp = "Data:Main Module," + strChannel + "," + Convert.ToString(cmd.USBData[3]);
                return strTemp + "|";
            }
            // Create Packets
            else if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xE5))
            {
                // The create-packet reply carries its status in byte 3, while the send-packet
                // reply below uses byte 2; only a value of 1 counts as acknowledged.
                if (cmd.USBData[3] == 1)
                {
                    return "ACK_PACKET_DATA";
                }
                else
                {
                    return "NAC_PACKET_DATA";
                }
            }
            // Send Packets
            else if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xE8))
            {
                if (cmd.USBData[2] == 1)
                {
                    return "ACK_PACKET_DATA";
                }
                else
                {
                    return "NAC_PACKET_DATA";
                }
            }
            return null;
        }

        // Creates Commands
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> listCmd = new List<CommandStructure>();
            CommandStructure objCmd;
            String[] strData;
            byte bChannel = 0;

            // Requests arrive as {command, "x,target,value"}; the field at index 1 picks the
            // action. A missing comma makes fields[1] throw IndexOutOfRangeException.
            String[] fields = cmd[1].Split(',');

            // Get Current Version Information
            if (cmd[0] == "GetInfo")
            {
                // Unmatched sub-actions fall through to the final return null.
                if (fields[1] == "GetAllVersionData")
                {
                    objCmd = new CommandStructure();

                    // Every frame has eight slots: category, command, then arguments, with unused
                    // slots filled with 255.
                    objCmd.Data = new System.Int16[8];
                    objCmd.Data[0] = Command.ELTEVEL_CATEGORY;
                    objCmd.Data[1] = Command.REQUEST_VERSION_COMMAND;
                    objCmd.Data[2] = Command.REQUEST_VERSION_ALL;
                    objCmd.Data[3] = 255;
                    objCmd.Data[4] = 255;
                    objCmd.Data[5] = 255;
                    objCmd.Data[6] = 255;
                    objCmd.Data[7] = 255;
                    listCmd.Add(objCmd);
                    return listCmd;
                }
            }
            else if (cmd[0] == "Control")
            {
                if (fields[1] == "ResetAll")
                {
                    objCmd = new CommandStructure();

                    objCmd.Data = new System.Int16[8];
                    objCmd.Data[0] = Command.ELTEVEL_CATEGORY;
                    objCmd.Data[1] = Command.RESET_COMMAND;
                    objCmd.Data[2] = 0;
                    objCmd.Data[3] = 255;
                    objCmd.Data[4] = 255;
                    objCmd.Data[5] = 255;
                    objCmd.Data[6] = 255;
                    objCmd.Data[7] = 255;
                    listCmd.Add(objCmd);
                    return listCmd;
                }
                else if (fields[1] == "Reset")
                {
                    // Reset differs from ResetAll only in the argument slot, 1 instead of 0.
                    objCmd = new CommandStructure();

                    objCmd.Data = new System.Int16[8];
                    objCmd.Data[0] = Command.ELTEVEL_CATEGORY;
                    objCmd.Data[1] = Command.RESET_COMMAND;
                    objCmd.Data[2] = 1;
                    objCmd.Data[3] = 255;
                    objCmd.Data[4] = 255;
                    objCmd.Data[5] = 255;
                    objCmd.Data[6] = 255;
                    objCmd.Data[7] = 255;
                    listCmd.Add(objCmd);
                    return listCmd;
                }
            }
            // Handle Channel Values
            else if (cmd[0] == "Data")
            {
                // fields - "ChannelData, Channel, Data"
                strData = fields[1].Split('#');
                // An empty target or nothing after '#' yields null, so no frame is built.
                if ((fields[1] == "") || (strData[1] == ""))
                    return null;

                // Only the prefix "VBATT Relay" maps to channel 0. Other names use the number
                // after '#', e.g. "Switched VBATT Relay#2" gives 2, and Convert.ToByte throws for
                // values above 255.
                if (strData[0] == "VBATT Relay")
                    bChannel = 0;
                else
                    bChannel = Convert.ToByte(strData[1]);

                byte data = 0;
                // The value is reduced to on or off: any number above zero, e.g. 7, sends 1, while
                // zero or a negative sends 0. A non-numeric field makes Convert.ToInt16 throw.
                if (Convert.ToInt16(fields[2]) > 0)
                {
                    data = 1;
                }

                objCmd = new CommandStructure();

                objCmd.Data = new System.Int16[8];
                objCmd.Data[0] = Command.MAIN_MODULE_CATEGORY;
                objCmd.Data[1] = Command.SET_SWITCH_COMMAND;
                objCmd.Data[2] = bChannel;
                objCmd.Data[3] = data;
                objCmd.Data[4] = 255;
                objCmd.Data[5] = 255;
                objCmd.Data[6] = 255;
                objCmd.Data[7] = 255;
                listCmd.Add(objCmd);
                return listCmd;
            }

                // Get Data
            else if (cmd[0] == "GetData")
            {
                // fields - "ChannelData, Channel, Data"
                strData = fields[1].Split('#');
                if ((fields[1] == "") || (strData[1] == ""))
                    return null;

                if (strData[0] == "VBATT Relay")
                    bChannel = 0;
                else
                    bChannel = Convert.ToByte(strData[1]);

                objCmd = new CommandStructure();

                objCmd.Data = new System.Int16[8];
                objCmd.Data[0] = Command.MAIN_MODULE_CATEGORY;
                // Same frame shape as a switch set, but slot 3 stays 255 because a status request
                // carries no value.
                objCmd.Data[1] = Command.REQUEST_SINGLE_SWITCH_STATUS;
                objCmd.Data[2] = bChannel;
                objCmd.Data[3] = 255;
                objCmd.Data[4] = 255;
                objCmd.Data[5] = 255;
                objCmd.Data[6] = 255;
                objCmd.Data[7] = 255;
                listCmd.Add(objCmd);
                return listCmd;
            }
            // Download firmware to processor
            else if (cmd[0] == "DownloadFirmware")
            {
                CreateFirmwarePackets fw = new CreateFirmwarePackets();
                // Firmware requests bypass the single-frame layout; the packet list comes from
                // CreateFirmwarePackets, fed with the whole request and the Filename set in the
                // constructor.
                return fw.ProcessMsg(cmd, Command.ELTEVEL_CATEGORY, Command.ELTEVEL_PROTOCOL_ID, 17, Filename);
            }

            // Unknown command names return null rather than an empty list.
            return null;
        }
    }
}
