/*
 * Translates between text commands and fixed-layout frames for a relay board, keeping the
 * requested relay states in four bitmask bytes. CreateCommands updates those masks from "Data"
 * entries without sending anything; a later "IXSATOControl,SetFault" sends the masks and turns on
 * mismatch checking. "ClearFault" sends all-zero relay bytes, and "Control,Reset" zeroes the
 * masks; both turn checking off. DecodeUSBMsg compares the relay bytes the board reports with the
 * same masks, so its error flag depends on which commands were created earlier. Input that matches
 * no known form gives null from either method.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Forms;

using CommonComponents;

namespace VallaTor
{
    public class IXSATORelayBoard1Plugin : HardwarePlugin
    {
        /// <summary>
        /// Each byte holds eight relays, with the lowest relay of its group in bit 0: sw5 holds
        /// relays 1-8, sw4 holds 9-16, sw3 holds 17-24 and sw2 holds 25-32. Frames carry them at
        /// USBData[9..12] in the order sw2, sw3, sw4, sw5.
        /// </summary>
        byte sw2 = 0;
        byte sw3 = 0;
        byte sw4 = 0;
        byte sw5 = 0;

        /// <summary>
        /// Set by SetFault and cleared by ClearFault and Reset. While false, DecodeUSBMsg reports
        /// RelayErrorBoard#1 as 0 whatever the board returns.
        /// </summary>
        bool active = false;

        /// <summary>
        /// Sets the identity and channel settings first and calls Initialize last. The assignment
        /// names are the same channel names DecodeUSBMsg writes into its Data records.
        /// </summary>
        public IXSATORelayBoard1Plugin()
        {
            base.Name = "Relay Board 1 (IXSATO)";
            base.Description = "IXSATO Relay Board 1 module";
            base.Version = "1.0.0";
            base.PluginDetails = this;

            base.ModuleName = "Relay Board 1 (IXSATO)";
            base.Identifier = "8";
            base.PartNumber = 8;
            base.Filename = ""; // NO FILE - COMMUNICATION ONLY

            base.MaxChannels = 30;
            base.ChannelName = "Relay#";
            base.ServerDescriptor = "ELTEVEL Gen1";
            base.SpecialFunction = "Main";

            base.AddChannelAssignmentName("CurrentFeedbackBoard#1", 1);
            base.AddChannelAssignmentName("RelayErrorBoard#1", 2);

            base.Initialize();
        }

        /// <summary>
        /// Accepts only frames whose bytes 0 and 2-5 match the header; byte 1 is not checked. Bytes
        /// 4 and 5 are in the reverse order of the 0xF8 0xF1 pair used in outgoing frames. Byte 8
        /// selects the reply kind, and each result ends with '|'.
        /// </summary>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            string sReturnString;
            bool bRet;

            // 0x12 0x?? 0x18 0xEF 0xF1 0xF8
            if ((cmd.USBData[0] == 18) && (cmd.USBData[2] == 24) && (cmd.USBData[3] == 239) && (cmd.USBData[4] == 241) && (cmd.USBData[5] == 248))
            {
                // Version reply. It yields two '|'-separated records: version "byte10.byte11" and
                // a current reading from bytes 14 (high) and 15 (low) times 0.0125. For example,
                // 0x01 and 0x90 give 400 * 0.0125 = 5.
                bRet = (cmd.USBData[8] == 6);
                if (bRet)
                {
                    sReturnString = "Version:Relay Board 1 (IXSATO),N/A,RelayBoard1," + Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";
                    sReturnString = sReturnString + "Data:Relay Board 1 (IXSATO),CurrentFeedbackBoard#1," + Convert.ToString((Convert.ToDouble(cmd.USBData[14])*256.0 + Convert.ToDouble(cmd.USBData[15]))*0.0125) + "|";

                    return sReturnString;
                }

                bRet = (cmd.USBData[8] == 4);
                if (bRet)
                {
                    sReturnString = "PowerUp:Relay Board 1 (IXSATO)";

                    return sReturnString + "|";
                }

                // Relay status reply. Bytes 9-12 are compared one for one with sw2..sw5.
                bRet = (cmd.USBData[8] == 1);
                if (bRet)
                {

                   // Example: active is true, sw5 is 0x05 and byte 12 is 0x04, so the flag is 1.
                   // If all four bytes match, or active is false, the flag is 0.
                   bRet = ((cmd.USBData[9] != sw2) || (cmd.USBData[10] != sw3) || (cmd.USBData[11] != sw4) || (cmd.USBData[12] != sw5)) && active;
                   if (bRet)
                        sReturnString = "Data:Relay Board 1 (IXSATO),RelayErrorBoard#1,1|";
                   else
                        sReturnString = "Data:Relay Board 1 (IXSATO),RelayErrorBoard#1,0|";

                   return sReturnString;
                }
            }
             
            // None of the above.
            return null;
        }

        /// <summary>
        /// cmd[0] names the command kind and cmd[1] holds comma-separated arguments. Any exception
        /// is caught and returns null, including a short cmd or args array, non-numeric text, or a
        /// relay number that does not fit a byte.
        /// </summary>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
           List<CommandStructure> theList = new List<CommandStructure>();
            try
            {
                CommandStructure RetCmd;
                string[] args, channel;
                bool bRet;
                byte relay;
                byte mask;

                args = cmd[1].Split(',');

                // Command from Commands Sent on Start.
                bRet = (cmd[0] == "Data");
                if (bRet)
                {
                    // Expects a form such as "x,Relay#5,1". The second field names the relay, and
                    // a third field of 1 or more switches it on.
                    if (args.Length != 3)
                        return null;

                    channel = args[1].Split('#');
                    bRet = (channel[0] != "Relay");

                    if (bRet)
                        return null;

                    // A channel with no '#' leaves relay at 0. Then relay-1 is -1, the shift count
                    // wraps to 31, and mask becomes 0, so no bit changes.
                    relay = 0;
                    bRet = channel.Length > 1;
                    if (bRet)
                        relay = Convert.ToByte(channel[1]);

                   // Picks the group byte and bit by range. For example, relay 10 fails relay <= 8
                   // but passes relay <= 16, so mask = 1 << 1 = 0x02 in sw4. A relay above 32
                   // changes nothing.
                   mask = 0x01;
                   bRet = (relay <= 8);
                   if (bRet)
                   {
                        mask <<= (relay-1);
                        bRet = (Convert.ToInt16(args[2]) >= 1);
                        if (bRet)
                            sw5 |= mask;
                        else
                            sw5 &= (byte)~mask;

                   } else
                   {
                        bRet = (relay <= 16);
                        if (bRet)
                        {
                            mask <<= (relay - 9);
                            bRet = (Convert.ToInt16(args[2]) >= 1);
                            if (bRet)
                                sw4 |= mask;
                            else
                                sw4 &= (byte)~mask;
                        }
                        else
                        {
                            bRet = (relay <= 24);
                            if (bRet)
                            {
                                mask <<= (relay - 17);
                                bRet = (Convert.ToInt16(args[2]) >= 1);
                                if (bRet)
                                    sw3 |= mask;
                                else
                                    sw3 &= (byte)~mask;
                            }
                            else
                            {
                                bRet = (relay <= 32);
                                if (bRet)
                                {
                                    mask <<= (relay - 25);
                                    bRet = (Convert.ToInt16(args[2]) >= 1);
                                    if (bRet)
                                        sw2 |= mask;
                                    else
                                        sw2 &= (byte)~mask;
                                }
                            }
                        }
                   }

                    // A Data entry only records state; nothing is sent until SetFault or Reset
                    // builds a frame.
                    return null;
                }             
            

                // Button Presses
                // This section is for Commands being Sent from DataLog or Aging that will not require a Waiting Function.
                bRet = (cmd[0] == "IXSATOControl");
                if (bRet)
                {

                    // Turns checking on before building the frame, which carries the current
                    // masks.
                    bRet = (args[1] == "SetFault");
                    if (bRet)
                    {
                        active = true;

                        // In the 24-entry frame only the first 16 are set. Byte 1 is 0xF4 for
                        // relay setting and 0xF1 for the version request, and byte 8 holds the
                        // function code that DecodeUSBMsg dispatches on in replies.
                        RetCmd = new CommandStructure();
                        RetCmd.Type = CommandType.GenForCommandToModule;
                        RetCmd.USBData = new int[24];
                        RetCmd.USBData[0] = 0x12;
                        RetCmd.USBData[1] = 0xF4;
                        RetCmd.USBData[2] = 0x18;
                        RetCmd.USBData[3] = 0xEF;
                        RetCmd.USBData[4] = 0xF8;
                        RetCmd.USBData[5] = 0xF1;
                        RetCmd.USBData[6] = 0x08;
                        RetCmd.USBData[7] = 0x02;
                        RetCmd.USBData[8] = 0x01;
                        RetCmd.USBData[9] = sw2;
                        RetCmd.USBData[10] = sw3;
                        RetCmd.USBData[11] = sw4;
                        RetCmd.USBData[12] = sw5;
                        RetCmd.USBData[13] = 0x00;
                        RetCmd.USBData[14] = 0x00;
                        RetCmd.USBData[15] = 0x00;
                        theList.Add(RetCmd);

                        return theList;
                    }

                    // Sends all-zero relay bytes but leaves sw2..sw5 as they were, so a later
                    // SetFault sends the earlier masks again.
                    bRet = (args[1] == "ClearFault");
                    if (bRet)
                    {
                        active = false;

                        RetCmd = new CommandStructure();
                        RetCmd.Type = CommandType.GenForCommandToModule;
                        RetCmd.USBData = new int[24];
                        RetCmd.USBData[0] = 0x12;
                        RetCmd.USBData[1] = 0xF4;
                        RetCmd.USBData[2] = 0x18;
                        RetCmd.USBData[3] = 0xEF;
                        RetCmd.USBData[4] = 0xF8;
                        RetCmd.USBData[5] = 0xF1;
                        RetCmd.USBData[6] = 0x08;
                        RetCmd.USBData[7] = 0x02;
                        RetCmd.USBData[8] = 0x01;
                        RetCmd.USBData[9] = 0x00;
                        RetCmd.USBData[10] = 0x00;
                        RetCmd.USBData[11] = 0x00;
                        RetCmd.USBData[12] = 0x00;
                        RetCmd.USBData[13] = 0x00;
                        RetCmd.USBData[14] = 0x00;
                        RetCmd.USBData[15] = 0x00;
                        theList.Add(RetCmd);

                        return theList;
                    }

                } // End of IXSATO Control Commands

                // Commands Sent on Squarewave Event.
                bRet = (cmd[0] == "GetData");
                // Nothing is sent for these events.
                if (bRet)
                {
                    return null;
                }

                // Commands Sent on Download FW.
                bRet = (cmd[0] == "DownloadFirmware");
                if (bRet)
                {
                    return null;
                }

                // Button Presses
                bRet = (cmd[0] == "GetInfoNoWait");
                if (bRet)
                {
                    // Requests function 0x06, padded with 0xFF. The board's answer is handled by
                    // the byte 8 == 6 branch of DecodeUSBMsg.
                    bRet = (args[1] == "GetAllVersionData");
                    if (bRet)
                    {
                        RetCmd = new CommandStructure();
                        RetCmd.Type = CommandType.GenForCommandToModule;
                        RetCmd.USBData = new int[24];
                        RetCmd.USBData[0] = 0x12;
                        RetCmd.USBData[1] = 0xF1;
                        RetCmd.USBData[2] = 0x18;
                        RetCmd.USBData[3] = 0xEF;
                        RetCmd.USBData[4] = 0xF8;
                        RetCmd.USBData[5] = 0xF1;
                        RetCmd.USBData[6] = 0x08;
                        RetCmd.USBData[7] = 0x02;
                        RetCmd.USBData[8] = 0x06;
                        RetCmd.USBData[9] = 0xFF;
                        RetCmd.USBData[10] = 0xFF;
                        RetCmd.USBData[11] = 0xFF;
                        RetCmd.USBData[12] = 0xFF;
                        RetCmd.USBData[13] = 0xFF;
                        RetCmd.USBData[14] = 0xFF;
                        RetCmd.USBData[15] = 0xFF;
                        theList.Add(RetCmd);

                        return theList;
                    }
                }

                // Button Presses
                bRet = (cmd[0] == "Control");
                if (bRet)
                {
                    bRet = (args[1] == "Reset");
                    if (bRet)
                    {
                        // The masks are cleared before the frame is built, so it carries zeros
                        // just like ClearFault. Unlike ClearFault, it also loses the recorded
                        // relay states.
                        sw2 = 0x00;
                        sw3 = 0x00;
                        sw4 = 0x00;
                        sw5 = 0x00;
                        active = false;


                        RetCmd = new CommandStructure();
                        RetCmd.Type = CommandType.GenForCommandToModule;
                        RetCmd.USBData = new int[24];
                        RetCmd.USBData[0] = 0x12;
                        RetCmd.USBData[1] = 0xF4;
                        RetCmd.USBData[2] = 0x18;
                        RetCmd.USBData[3] = 0xEF;
                        RetCmd.USBData[4] = 0xF8;
                        RetCmd.USBData[5] = 0xF1;
                        RetCmd.USBData[6] = 0x08;
                        RetCmd.USBData[7] = 0x02;
                        RetCmd.USBData[8] = 0x01;
                        RetCmd.USBData[9] = sw2;
                        RetCmd.USBData[10] = sw3;
                        RetCmd.USBData[11] = sw4;
                        RetCmd.USBData[12] = sw5;
                        RetCmd.USBData[13] = 0x00;
                        RetCmd.USBData[14] = 0x00;
                        RetCmd.USBData[15] = 0x00;
                        theList.Add(RetCmd);

                        return theList;
                    }
                } // Button Presses
                // Returns null for unrecognised kinds and for known kinds with unknown arguments.
                return null;
            } // End of Try
            catch (Exception)
            {
                return null;
            }
        }
    }
}
