/*
 * Translates between text commands and fixed-layout 24-value packets for a relay board of up to 32
 * relays, stored as four bytes of eight relays each. CreateCommands turns "Data" requests into bit
 * changes in those bytes without sending anything. "SetFault" then sends the stored pattern and
 * sets an armed flag, "ClearFault" sends all zeros, and "Control,Reset" wipes the pattern.
 * DecodeUSBMsg reads replies that match a fixed header and turns them into '|'-terminated strings.
 * The fault status it reports depends on the stored bytes and the armed flag that the transmit
 * side leaves behind.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class IXSATORelayBoard4Plugin : HardwarePlugin
    {
        /// <summary>
        /// Shadow copy of relays 25–32; each bit is one relay. Sent at packet index 9 and compared
        /// with reply index 9.
        /// </summary>
        private byte sw2 = 0;
        /// <summary>
        /// Relays 17–24, sent at and compared with index 10.
        /// </summary>
        private byte sw3 = 0;
        /// <summary>
        /// Relays 9–16, sent at and compared with index 11.
        /// </summary>
        private byte sw4 = 0;
        /// <summary>
        /// Relays 1–8, sent at and compared with index 12.
        /// </summary>
        private byte sw5 = 0;
        /// <summary>
        /// Set by SetFault and cleared by ClearFault and Reset. While false, DecodeUSBMsg always
        /// reports RelayErrorBoard#4 as 0, whatever the board returns.
        /// </summary>
        private bool active = false;

        public IXSATORelayBoard4Plugin()
        {
            Name = "Relay Board 4 (IXSATO)";
            Description = "IXSATO Relay Board 4 module";
            Version = "1.0.0";
            PluginDetails = this;

            base.ModuleName = "Relay Board 4 (IXSATO)";
            base.Identifier = "8";
            base.PartNumber = 8;
            base.Filename = "";

            base.MaxChannels = 30;
            base.ChannelName = "Relay#";
            base.ServerDescriptor = "ELTEVEL Gen1";
            base.SpecialFunction = "Main";

            // The two assignment names are registered with indices 1 and 2. Both names reappear in
            // the data strings built by DecodeUSBMsg.
            base.AddChannelAssignmentName("CurrentFeedbackBoard#4", 1);
            base.AddChannelAssignmentName("RelayErrorBoard#4", 2);

            // Called only after every property and assignment name above has been set.
            base.Initialize();
        }

        // **************************************************************
        // ***************** Receive Section ****************************
        // **************************************************************
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            // Only replies with 18, 24, 239, 241, 251 at indices 0 and 2–5 are decoded. Index 8
            // then selects the reply kind: 6 is version, 4 is power-up, 1 is relay status.
            string decodestring;

            if ((cmd.USBData[0] == 18) &&
                (cmd.USBData[2] == 24) &&
                (cmd.USBData[3] == 239) &&
                (cmd.USBData[4] == 241) &&
                (cmd.USBData[5] == 251))
            {
                // Version - Relay Board 4
                if (cmd.USBData[8] == 6)
                {
                    // Produces two records in one string. For example, bytes 2 and 5 at indices 10
                    // and 11 give version "2.5".
                    decodestring = "Version:Relay Board 4 (IXSATO),N/A,RelayBoard4," +
                        Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";

                    // Current Feedback Board - Convert ADC counts to volts
                    decodestring += "Data:Relay Board 4 (IXSATO),CurrentFeedbackBoard#4," +
                        Convert.ToString((Convert.ToDouble(cmd.USBData[14]) * 256.0 +
                        Convert.ToDouble(cmd.USBData[15])) * 0.0125) + "|";

                    // The current value is (high*256 + low)*0.0125. For example, 0x01 and 0x90
                    // give 400*0.0125 = 5, so the record is "…,CurrentFeedbackBoard#4,5|".
                    return decodestring;
                }
                else if (cmd.USBData[8] == 4)
                {
                    // Power-up
                    decodestring = "PowerUp:Relay Board 4 (IXSATO)";
                    return decodestring + "|";
                }
                else if (cmd.USBData[8] == 1)
                {
                    // Reports an error only when armed and at least one of the four returned bytes
                    // differs from the stored pattern. For example, with sw5 = 0x01 and active
                    // set, a reply with 0 at index 12 gives 1. Equal bytes, or any reply while not
                    // armed, give 0.
                    if (((cmd.USBData[9] != sw2) || (cmd.USBData[10] != sw3) || (cmd.USBData[11] != sw4) || (cmd.USBData[12] != sw5)) &&
                        active)
                    {
                        decodestring = "Data:Relay Board 4 (IXSATO),RelayErrorBoard#4,1|";
                        return decodestring;
                    }
                    else
                    {
                        decodestring = "Data:Relay Board 4 (IXSATO),RelayErrorBoard#4,0|";
                        return decodestring;
                    }
                }
            }

            // All others just pass through unprocessed
            return null;
        }
        // **************************************************************
        // ***************** Transmit Section ***************************
        // **************************************************************

        // Create a command to send data or request for data from the GUI
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            // The method returns null when no packet is needed. Otherwise it returns this list
            // with exactly one high-priority packet.
            List<CommandStructure> ComToHardware = new List<CommandStructure>();

            // Any conversion failure or missing field inside the try, such as a cmd[1] without a
            // comma, ends in the catch and returns null.
            try
            {
                // cmd[0] selects the command kind. cmd[1] is a comma list whose second field holds
                // the relay channel or the subcommand.
                string[] commandString = cmd[1].Split(',');
                CommandStructure comStr;

                // **************** Data ****************
                if (cmd[0] == "Data")
                {
                    // e.g,   Data Relay#5,> where '#' is the channel number, ',' is the parm delimiter
                    if (commandString.Length != 3) return null;

                   // Expects a value such as "Relay#10". Any name other than "Relay" is rejected,
                   // and a number above 255 makes Convert.ToByte throw.
                   string[] channel = commandString[1].Split('#');

                    if (channel[0] != "Relay") return null;

                    byte relay =  0;
                    // Numbers 33–255 pass this conversion but match none of the ranges below, so
                    // nothing changes.
                    if (channel.Length > 1) relay = Convert.ToByte(channel[1]);

                    byte mask = 1;

                    // Relay #1...$8
                    if (relay <= 8)
                    {
                        // Relay n sets bit (n-1) of its byte: relay 1 is 0x01 and relay 8 is 0x80.
                        // A relay of 0 (no '#' or "Relay#0") reaches here too, and (relay-1) as an
                        // int is -1, which C# masks to a shift of 31, so mask is 0 after the byte
                        // conversion and no bit is changed.
                        mask <<= (relay-1);
                        // Any third field greater than zero turns the relay on; zero or a negative
                        // value turns it off. A non-integer value throws and returns null.
                        if (Convert.ToInt16(commandString[2]) > 0) sw5 |= mask;
                        else sw5 &= (byte)~mask;
                    }
                    else if (relay <= 16)		// Relay #9...#16
                    {
                        // For example, relay 10 gives mask 1<<1 = 0x02, and "Relay#10,1" turns sw4
                        // from 0x00 into 0x02.
                        mask <<= (relay - 9);
                        if (Convert.ToInt16(commandString[2]) > 0) sw4 |= mask;
                        else sw4 &= (byte)~mask;
                    }
                    else if (relay <= 24)		// Relay #17...#24
                    {
                        mask <<= (relay - 17);
                        if (Convert.ToInt16(commandString[2]) > 0) sw3 |= mask;
                        else sw3 &= (byte)~mask;
                    }
                    else if (relay <= 32)		// Relay #25...#32
                    {
                        mask <<= (relay - 25);
                        if (Convert.ToInt16(commandString[2]) > 0) sw2 |= mask;
                        else sw2 &= (byte)~mask;
                    }
                    // Data requests only change the stored pattern. The pattern reaches the board
                    // only with the next SetFault or Reset.
                    return null;
                }

                // **************** Controls ****************
                else if (cmd[0] == "IXSATOControl")
                {
                    // Subcommands other than SetFault and ClearFault fall through to the final
                    // return null.
                    if (commandString[1] == "SetFault")
                    {
                        // Arms fault checking, so status replies are compared with the pattern
                        // sent in this same packet.
                        active = true;

                        // Create a SET command packet
                        comStr = new CommandStructure();
                        comStr.Type = CommandType.HIGH_PRIORITY;

                        // Indices 16–23 are never written and stay 0 from the array allocation.
                        comStr.USBData = new int[24];
                        comStr.USBData[0] = 18;							// FROM - Always 18
                        comStr.USBData[1] = 244;							// Arbitrary number	
                        comStr.USBData[2] = 24;  											// TO - Always 24
                        comStr.USBData[3] = 239;											// Command - Set it
                        comStr.USBData[4] = 251;											// Atlas Data Type #2
                        comStr.USBData[5] = 241;											// Atlas Data Type #1
                        comStr.USBData[6] = 8;										        // Data Length
                        comStr.USBData[7] = 2;											    // Address Length

                        // Kind 1 at index 8 is the relay-state command; indices 9–12 carry the
                        // four pattern bytes in the order DecodeUSBMsg compares them.
                        comStr.USBData[8] =1;
                        comStr.USBData[9] = sw2;
                        comStr.USBData[10] = sw3;
                        comStr.USBData[11] = sw4;
                        comStr.USBData[12] = sw5;
                        comStr.USBData[13] = 0;
                        comStr.USBData[14] = 0;
                        comStr.USBData[15] = 0;

                        ComToHardware.Add(comStr);

                        // Return the command list
                        return ComToHardware;
                    }
                    else if (commandString[1] == "ClearFault")
                    {
                        // Only the flag and the sent packet change; sw2–sw5 keep their values. A
                        // later SetFault therefore resends the same pattern.
                        active = false;
                        
                        // Create a SET command packet
                        comStr = new CommandStructure();
                        comStr.Type = CommandType.HIGH_PRIORITY;

                        comStr.USBData = new int[24];
                        comStr.USBData[0] = 18;							// FROM - Always 18
                        comStr.USBData[1] = 244;							// Arbitrary number	
                        comStr.USBData[2] = 24;  											// TO - Always 24
                        comStr.USBData[3] = 239;											// Command - Set it
                        comStr.USBData[4] = 251;											// Atlas Data Type #2
                        comStr.USBData[5] = 241;											// Atlas Data Type #1
                        comStr.USBData[6] = 8;										        // Data Length
                        comStr.USBData[7] = 2;											    // Address Length

                        comStr.USBData[8] =1;
                        // All relays are sent as off, whatever the stored pattern holds.
                        comStr.USBData[9] = 0;
                        comStr.USBData[10] = 0;
                        comStr.USBData[11] = 0;
                        comStr.USBData[12] = 0;
                        comStr.USBData[13] = 0;
                        comStr.USBData[14] = 0;
                        comStr.USBData[15] = 0;

                        ComToHardware.Add(comStr);

                        // Return the command list
                        return ComToHardware;
                    }
                }

                // **************** Get Data ****************
                else if (cmd[0] == "GetData")
                {
                    // No packet is built for this request.
                    return null;
                }

                // **************** Flash Firmware ****************
                else if (cmd[0] == "DownloadFirmware")
                {
                    // No firmware packet is built; the request returns null.
                    return null;
                }

                // **************** Miscellaneous ****************
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // Any other subcommand returns null below.
                    if (commandString[1] == "GetAllVersionData")
                    {
                        // Create a SET command packet
                        comStr = new CommandStructure();
                        comStr.Type = CommandType.HIGH_PRIORITY;
                        comStr.USBData = new int[24];
                        comStr.USBData[0] = 18;					// FROM - Always 18
                        // Index 1 here is 241, while the relay-state packets use 244.
                        comStr.USBData[1] = 241;					// Arbitrary number	
                        comStr.USBData[2] = 24;  									// TO - Always 24
                        comStr.USBData[3] = 239;									// Command - Set it
                        comStr.USBData[4] = 251;									// Atlas Data Type #2
                        comStr.USBData[5] = 241;									// Atlas Data Type #1
                        comStr.USBData[6] = 8;								        // Data Length
                        comStr.USBData[7] = 2;									    // Address Length

                        // Kind 6 matches the reply kind that DecodeUSBMsg parses into the version
                        // and current-feedback records.
                        comStr.USBData[8] = 6;
                        comStr.USBData[9] = 0xFF;
                        comStr.USBData[10] = 0xFF;
                        comStr.USBData[11] = 0xFF;
                        comStr.USBData[12] = 0xFF;
                        comStr.USBData[13] = 0xFF;
                        comStr.USBData[14] = 0xFF;
                        comStr.USBData[15] = 0xFF;

                        ComToHardware.Add(comStr);

                        // Return the command list
                        return ComToHardware;
                    }
                    else
                    {
                        return null;
                    }
                }

                // **************** Control Commands ****************
                else if (cmd[0] == "Control")
                {
                    if (commandString[1] == "Reset")
                    {
                        // The bytes are zeroed before the packet is built, so the pattern written
                        // at indices 9–12 below is always all zeros. Later Data requests start
                        // from a blank pattern.
                        sw2 = 0;
                        sw3 = 0;
                        sw4 = 0;
                        sw5 = 0;
                        // Disarms checking, so status replies report 0 until the next SetFault.
                        active = false;

                        // Create a SET command packet
                        comStr = new CommandStructure();
                        comStr.Type = CommandType.HIGH_PRIORITY;

                        comStr.USBData = new int[24];
                        comStr.USBData[0] = 18;							// FROM - Always 18
                        comStr.USBData[1] = 244;							// Arbitrary number	
                        comStr.USBData[2] = 24;  											// TO - Always 24
                        comStr.USBData[3] = 239;											// Command - Set it
                        comStr.USBData[4] = 251;											// Atlas Data Type #2
                        comStr.USBData[5] = 241;											// Atlas Data Type #1
                        comStr.USBData[6] = 8;										        // Data Length
                        comStr.USBData[7] = 2;											    // Address Length

                        comStr.USBData[8] = 1;
                        comStr.USBData[9] = sw2;
                        comStr.USBData[10] = sw3;
                        comStr.USBData[11] = sw4;
                        comStr.USBData[12] = sw5;
                        comStr.USBData[13] = 0;
                        comStr.USBData[14] = 0;
                        comStr.USBData[15] = 0;

                        ComToHardware.Add(comStr);

                        // Return the command list
                        return ComToHardware;
                    }
                }
                // Control or IXSATOControl subcommands that are not recognised, and unknown
                // cmd[0] values, fall through to here and produce no packet.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
