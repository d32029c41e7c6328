/*
 * Drives a 30-channel relay board over a USB/HID link and turns the board's replies into text
 * messages that each end in '|'. Profile "Data" commands only flip bits in four shadow bytes (sw2
 * to sw5) and send nothing. A later "FMETControl,SetFault" copies those bytes into one outgoing
 * frame and arms the error check, while "ClearFault" and "Control,Reset" send all-zero relay bytes
 * and disarm it. DecodeUSBMsg compares a relay-state reply with the shadow bytes, so its error
 * result depends on which CreateCommands calls came before. Both methods share the shadow bytes
 * and the active flag as instance state.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class FMETRelayBoard3Plugin : HardwarePlugin
    {
        #region variables

        /// <summary>
        /// Shadow bit masks of the requested relay states: sw5 holds channels 1 to 8, sw4 holds 9
        /// to 16, sw3 holds 17 to 24 and sw2 holds 25 to 32, with the lowest channel of each group
        /// in bit 0. They go out in frame positions 9 to 12 in the order sw2, sw3, sw4, sw5.
        /// </summary>
        private byte sw2 = 0;
        private byte sw3 = 0;
        private byte sw4 = 0;
        private byte sw5 = 0;
        /// <summary>
        /// SetFault sets this, and ClearFault and Reset clear it; while it is false, DecodeUSBMsg
        /// always reports RelayErrorBoard#3 as 0.
        /// </summary>
        private bool active = false;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for HID functions
        /// </summary>
        public FMETRelayBoard3Plugin()
        {
            Name = "Relay Board 3 (FMET)";
            Description = "FMET Relay Board 3 module";
            Version = "1.0.0";
            PluginDetails = this;

            ModuleName = "Relay Board 3 (FMET)";
            Identifier = "8";
            PartNumber = 8;
            Filename = "";
            MaxChannels = 30;
            ChannelName = "Relay#";
            ServerDescriptor = "ELTEVEL Gen1";
            SpecialFunction = "Main";

            // These assignment names match the channel names that DecodeUSBMsg writes into its
            // Data messages.
            AddChannelAssignmentName("CurrentFeedbackBoard#3", 1);
            AddChannelAssignmentName("RelayErrorBoard#3", 2);
            Initialize();
        }
        #endregion

        #region Public Class Methods

        /// <summary>
        /// Decodes a read from the USB/HID interface
        /// </summary>
        /// <param name="cmd">Data from USB interface.</param>
        /// <returns>string now the error/version message</returns>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            string strMsg;

            // Replies whose fixed header bytes don't match, or whose type byte at index 8 is not
            // 6, 4 or 1, fall through and return null.
            if ((cmd.USBData[0] == 0x12) && (cmd.USBData[2] == 0x18) && (cmd.USBData[3] == 0xef) &&
            (cmd.USBData[4] == 0xf1) && (cmd.USBData[5] == 0xfa))
            {   // This is a proper response from a ELTEVEL board
                // Type 6 is the reply to the GetAllVersionData request built in CreateCommands;
                // bytes 10 and 11 form the version, joined with a dot.
                if (cmd.USBData[8] == 6)  // get data
                {   // respond with the version
                    strMsg = "Version:Relay Board 3 (FMET),N/A,RelayBoard3," + Convert.ToString(cmd.USBData[10]) + "." +
                        Convert.ToString(cmd.USBData[11]) + "|";
                    // Current is the big-endian 16-bit value in bytes 14 and 15 times 0.0125; for
                    // example, 0x01 and 0x90 give 400, which yields 5. The version part and the
                    // data part share one returned string, and each ends in '|'.
                    strMsg += "Data:Relay Board 3 (FMET),CurrentFeedbackBoard#3," + 
                        Convert.ToString(((Convert.ToDouble(cmd.USBData[14]) * 256 + Convert.ToDouble(cmd.USBData[15]))
                        * 0.0125)) + "|";
                    return strMsg;
                }
                else if (cmd.USBData[8] == 4)   // power up packet
                {
                    // A power-up packet yields only a PowerUp message and leaves the shadow state
                    // untouched.
                    strMsg = "PowerUp:Relay Board 3 (FMET)";
                    return strMsg + "|"; 
                }
                else if (cmd.USBData[8] == 1)
                {
                    // Bytes 9 to 12 of the reply are compared with sw2 to sw5 as last set through
                    // CreateCommands; any difference while active reports 1, otherwise 0. For
                    // example, after Relay#10 is set and SetFault is sent, a reply with 0x02 at
                    // index 11 and matching other bytes gives 0.
                    if (((cmd.USBData[9] != sw2) || (cmd.USBData[10] != sw3) || (cmd.USBData[11] != sw4) ||
                        (cmd.USBData[12] != sw5)) && active)
                    {
                        strMsg = "Data:Relay Board 3 (FMET),RelayErrorBoard#3,1|";
                        return strMsg;
                    }
                    else
                    {
                        strMsg = "Data:Relay Board 3 (FMET),RelayErrorBoard#3,0|";
                        return strMsg;
                    }


                }
            }
           
            return null;
        }

        /// <summary>
        /// Creates command structures from command strings found in profile
        /// </summary>
        /// <param name="cmd">command string</param>
        /// <returns>List<cmd_structure></returns>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> cmd_list = new List<CommandStructure>();
            try
            {
                // cmd[0] selects the command kind, and cmd[1] holds comma-separated arguments
                // whose second field names the channel or the action. A cmd with fewer than two
                // elements throws, and the catch returns null.
                string[] args = cmd[1].Split(',');      // args[1] is the channel name, with channel # appended
                if (cmd[0] == "Data")
                {
                    // Data needs exactly three fields, for example "x,Relay#10,1"; any other field
                    // count or channel prefix yields null with no change to the state.
                    if (args.Length != 3)
                        return null;
                    string[] channel = args[1].Split('#');
                    if (channel[0] != "Relay")
                        return null;
                    byte ch = 0;
                    if (channel.Length > 1)
                        ch = Convert.ToByte(channel[1]);      // byte channel number
                    byte val = 1;
                    // The channel number picks a shadow byte and the bit inside it. Relay#10 falls
                    // in the 9 to 16 group, so val becomes 1 << 1 = 0x02 in sw4. A value of 1 or
                    // more sets the bit, anything lower clears it, and a non-numeric value throws
                    // and ends in null.
                    if (ch <= 8)     // do shift to get a 1 in proper spot to move around
                    {
                        val <<= (ch - 1);
                        if (Convert.ToInt16(args[2]) >= 1)
                            this.sw5 |= val;
                        else
                            this.sw5 &= ((byte)~val);
                    }
                    else if (ch <= 16)
                    {
                        val <<= (ch - 9);
                        if (Convert.ToInt16(args[2]) >= 1)
                            this.sw4 |= val;
                        else
                            this.sw4 &= ((byte)~val);
                    }
                    else if (ch <= 24)
                    {
                        val <<= (ch - 17);
                        if (Convert.ToInt16(args[2]) >= 1)
                            this.sw3 |= val;
                        else
                            this.sw3 &= ((byte)~val);
                    }
                    else if (ch <= 32)
                    {
                        val <<= (ch - 25);
                        if (Convert.ToInt16(args[2]) >= 1)
                            this.sw2 |= val;
                        else
                            this.sw2 &= ((byte)~val);
                    }
                    // Data only edits the shadow bytes and returns null, so nothing reaches the
                    // board until a SetFault command sends them.
                    return null;
                }
                else if (cmd[0] == "FMETControl")
                {
                    if (args[1] == "SetFault")
                    {
                        // Arms the mismatch check in DecodeUSBMsg, and the frame is then built
                        // from the current shadow bytes. Changes made by later Data commands are
                        // not sent until the next SetFault.
                        active = true;
                        CommandStructure com = new CommandStructure();
                        com.Type = CommandType.USBSendOnly;
                        // Indices 16 to 23 are never assigned and stay zero from array creation.
                        com.USBData = new int[24];
                        com.USBData[0] = 0x12;
                        com.USBData[1] = 0xf4;
                        com.USBData[2] = 0x18;
                        com.USBData[3] = 0xef;
                        com.USBData[4] = 0xfa;
                        com.USBData[5] = 0xf1;
                        com.USBData[6] = 0x08;
                        com.USBData[7] = 0x02;
                        com.USBData[8] = 1;
                        com.USBData[9] = sw2;
                        com.USBData[10] = sw3;
                        com.USBData[11] = sw4;
                        com.USBData[12] = sw5;
                        com.USBData[13] = 0x00;
                        com.USBData[14] = 0x00;
                        com.USBData[15] = 0x00;
                        cmd_list.Add(com);
                        return cmd_list;
                    }
                    else if (args[1] == "ClearFault")
                    {
                        // Disarms the error check and sends zero relay bytes but leaves sw2 to sw5
                        // as they are, so a later SetFault resends the earlier pattern.
                        active = false;
                        CommandStructure com = new CommandStructure();
                        com.Type = CommandType.USBSendOnly;
                        com.USBData = new int[24];
                        com.USBData[0] = 0x12;
                        com.USBData[1] = 0xf4;
                        com.USBData[2] = 0x18;
                        com.USBData[3] = 0xef;
                        com.USBData[4] = 0xfa;
                        com.USBData[5] = 0xf1;
                        com.USBData[6] = 0x08;
                        com.USBData[7] = 0x02;
                        com.USBData[8] = 1;
                        com.USBData[9] = 0;
                        com.USBData[10] = 0;
                        com.USBData[11] = 0;
                        com.USBData[12] = 0;
                        com.USBData[13] = 0x00;
                        com.USBData[14] = 0x00;
                        com.USBData[15] = 0x00;
                        cmd_list.Add(com);
                        return cmd_list;
                    }
                }
                else if (cmd[0] == "GetData")
                {
                    // GetData and DownloadFirmware build nothing and return null.
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    return null;
                }
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // Requests the type 6 reply that DecodeUSBMsg turns into the version and
                    // current feedback messages; bytes 9 to 15 are filled with 0xff rather than
                    // relay state.
                    if (args[1] == "GetAllVersionData")
                    {
                        CommandStructure com = new CommandStructure();
                        com.Type = CommandType.USBSendOnly;
                        com.USBData = new int[24];
                        com.USBData[0] = 0x12;
                        com.USBData[1] = 0xf1;
                        com.USBData[2] = 0x18;
                        com.USBData[3] = 0xef;
                        com.USBData[4] = 0xfa;
                        com.USBData[5] = 0xf1;
                        com.USBData[6] = 0x08;
                        com.USBData[7] = 0x02;
                        com.USBData[8] = 6;
                        com.USBData[9] = 0xff;
                        com.USBData[10] = 0xff;
                        com.USBData[11] = 0xff;
                        com.USBData[12] = 0xff;
                        com.USBData[13] = 0xff;
                        com.USBData[14] = 0xff;
                        com.USBData[15] = 0xff;
                        cmd_list.Add(com);
                        return cmd_list;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (args[1] == "Reset")
                    {
                        // The shadow bytes are cleared before the frame copies them, so the frame
                        // carries zeros and later Data commands start from all relays off.
                        sw2 = 0;
                        sw3 = 0;
                        sw4 = 0;
                        sw5 = 0;
                        active = false;
                        CommandStructure com = new CommandStructure();
                        com.Type = CommandType.USBSendOnly;
                        com.USBData = new int[24];
                        com.USBData[0] = 0x12;
                        com.USBData[1] = 0xf4;
                        com.USBData[2] = 0x18;
                        com.USBData[3] = 0xef;
                        com.USBData[4] = 0xfa;
                        com.USBData[5] = 0xf1;
                        com.USBData[6] = 0x08;
                        com.USBData[7] = 0x02;
                        com.USBData[8] = 1;
                        com.USBData[9] = sw2;
                        com.USBData[10] = sw3;
                        com.USBData[11] = sw4;
                        com.USBData[12] = sw5;
                        com.USBData[13] = 0x00;
                        com.USBData[14] = 0x00;
                        com.USBData[15] = 0x00;
                        cmd_list.Add(com);
                        return cmd_list;
                    }
                }

                // Unknown command kinds or action names return null, as does any exception from
                // parsing or indexing.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }

}
