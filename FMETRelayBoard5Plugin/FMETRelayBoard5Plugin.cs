/*
 * Keeps a shadow copy of up to 32 relay states in four bytes and exchanges fixed-header USB
 * packets with the board. "Data" commands only edit the shadow bits. "FMETControl,SetFault" sends
 * those bits to the hardware and turns on error checking. "ClearFault" sends all-off relays and
 * turns checking off. "Control,Reset" clears the shadow and sends all-off relays. DecodeUSBMsg
 * turns replies into pipe-terminated strings, and reports a relay error only while checking is on
 * and the reported relay bytes differ from the shadow, so relay states must be set before
 * SetFault.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class FMETRelayBoard5Plugin : HardwarePlugin
    {
        /// <summary>
        /// Shadow relay bytes, one bit per relay: sw5 holds relays 1–8, sw4 holds 9–16, sw3 holds
        /// 17–24 and sw2 holds 25–32. Packets carry them at bytes 9–12 in the order sw2, sw3, sw4,
        /// sw5.
        /// </summary>
        private byte sw2 = 0;
        private byte sw3 = 0;
        private byte sw4 = 0;
        private byte sw5 = 0;
        /// <summary>
        /// Set by SetFault and cleared by ClearFault and Reset; while false, DecodeUSBMsg reports
        /// no relay error.
        /// </summary>
        private bool active = false;
        
        public FMETRelayBoard5Plugin()
        {
            Name = "Relay Board 5 (FMET)";
            Description = "FMET Relay Board 5 module";
            Version = "1.0.0";
            PluginDetails = this;

            ModuleName = "Relay Board 5 (FMET)";
            Identifier = "8";
            PartNumber = 8;
            Filename = "";
            MaxChannels = 30;
            ChannelName = "Relay#";
            ServerDescriptor = "ELTEVEL Gen1";
            SpecialFunction = "Main";
            // These names are the channel names that DecodeUSBMsg emits in its "Data:" strings.
            AddChannelAssignmentName("CurrentFeedbackBoard#5", 1);
            AddChannelAssignmentName("RelayErrorBoard#5", 2);
            Initialize();
        }

        //Decode the usb packet coming back from the hardware
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            string buf;
            // Incoming packets share a header whose bytes 4 and 5 are 241,252, the reverse of
            // outgoing packets. Byte 8 picks the reply kind: 6 is version, 4 is power-up and 1 is
            // relay status.
            if (cmd.USBData[0] == 18 && cmd.USBData[2] == 24 && cmd.USBData[3] == 239 && cmd.USBData[4] == 241 && cmd.USBData[5] == 252 && cmd.USBData[8] == 6)
            {
                buf = "Version:Relay Board 5 (FMET),N/A,RelayBoard5," +
                                                Convert.ToString(cmd.USBData[10]) + "." +
                                                Convert.ToString(cmd.USBData[11]) + "|";
                // Bytes 14 and 15 form a big-endian 16-bit count scaled by 0.0125; for example 1
                // and 144 give 400, and 400 × 0.0125 is 5.
                buf += "Data:Relay Board 5 (FMET),CurrentFeedbackBoard#5," + Convert.ToString(((Convert.ToDouble(cmd.USBData[14]) * 256.0) + Convert.ToDouble(cmd.USBData[15])) * 0.0125) + "|";
                return buf;
            }

            if (cmd.USBData[0] == 18 && cmd.USBData[2] == 24 && cmd.USBData[3] == 239 && cmd.USBData[4] == 241 && cmd.USBData[5] == 252 && cmd.USBData[8] == 4)
            {
                buf = "PowerUp:Relay Board 5 (FMET)";
                return buf + "|";
            }
            if (cmd.USBData[0] == 18 && cmd.USBData[2] == 24 && cmd.USBData[3] == 239 && cmd.USBData[4] == 241 && cmd.USBData[5] == 252 && cmd.USBData[8] == 1)
            {
                // Reported bytes 9–12 are compared with the shadow in the same order they were
                // sent; any mismatch counts only while active is true.
                if((cmd.USBData[9]!=sw2 || cmd.USBData[10] != sw3 || cmd.USBData[11] != sw4 || cmd.USBData[12] != sw5) && active)
                {
                    buf = "Data:Relay Board 5 (FMET),RelayErrorBoard#5,1|";
                    return buf;
                }
                buf = "Data:Relay Board 5 (FMET),RelayErrorBoard#5,0|";
                return buf;
            }
            // Packets matching none of the three headers are ignored by returning null.
            return null;
        }

        //Create the USB packet to send to the hardware
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> cmdList = new List<CommandStructure>();
            byte index, bit;
            try
            {
                // cmd[0] is the command kind and cmd[1] a comma-separated argument list; a missing
                // cmd[1] throws and is caught below, returning null.
                string[] args = cmd[1].Split(",".ToCharArray());
                if (cmd[0] == "Data")
                {
                    if (args.Length != 3) return null;
                    string[] channel = args[1].Split("#".ToCharArray());
                    if (channel[0] != "Relay") return null;
                    index = 0;
                    // Without a "#n" suffix the index stays 0; a number above 255 or a non-number
                    // makes Convert.ToByte throw, which is caught.
                    if (channel.Length > 1) index = Convert.ToByte(channel[1]);
                    bit = 1;
                    // For index 0 the shift count is -1, which C# masks to 31, so bit ends up 0
                    // and no relay changes; indexes above 32 match no branch and also change
                    // nothing.
                    if (index <= 8)
                    {
                        // For example "Relay#10" falls in the second range, so bit = 1 << 1 = 0x02
                        // and relay 10 is bit 1 of sw4.
                        bit <<= (index - 1);
                        // Any value of 1 or more turns the relay on and 0 or less turns it off; a
                        // non-numeric value throws before any bit changes.
                        if (Convert.ToInt16(args[2]) >= 1) sw5 |= bit; else sw5 &= (byte)~bit;
                    }
                    else if (index <= 16)
                    {
                        bit <<= (index - 9);
                        if (Convert.ToInt16(args[2]) >= 1) sw4 |= bit; else sw4 &= (byte)~bit;
                    }
                    else if (index <= 24)
                    {
                        bit <<= (index - 17);
                        if (Convert.ToInt16(args[2]) >= 1) sw3 |= bit; else sw3 &= (byte)~bit;
                    }
                    else if (index <= 32)
                    {
                        bit <<= (index - 25);
                        if (Convert.ToInt16(args[2]) >= 1) sw2 |= bit; else sw2 &= (byte)~bit;
                    }
                    // Data builds no packet; changes wait in the shadow until SetFault sends them.
                    return null;
                }
                else if (cmd[0] == "FMETControl")
                {
                    // Only args[1] is read here, so arguments after the subcommand are ignored.
                    if (args[1] == "SetFault")
                    {
                        // Checking is turned on before the packet is built, so replies that arrive
                        // after this packet are compared with the bits it sends.
                        active = true;
                        CommandStructure command = new CommandStructure();
                        command.Type = CommandType.ctUSBCmd;
                        command.USBData = new int[24];
                        command.USBData[0] = 18;
                        command.USBData[1] = 244;
                        command.USBData[2] = 24;
                        command.USBData[3] = 239;
                        command.USBData[4] = 252;
                        command.USBData[5] = 241;
                        command.USBData[6] = 8;
                        command.USBData[7] = 2;
                        command.USBData[8] = 1;
                        command.USBData[9] = sw2;
                        command.USBData[10] = sw3;
                        command.USBData[11] = sw4;
                        command.USBData[12] = sw5;
                        command.USBData[13] = 0;
                        command.USBData[14] = 0;
                        command.USBData[15] = 0;

                        cmdList.Add(command);
                        return cmdList;
                    }
                    // The shadow bytes are left unchanged, so a later SetFault sends the same
                    // relay states again.
                    if (args[1] == "ClearFault")
                    {
                        active = false;
                        CommandStructure command = new CommandStructure();
                        command.Type = CommandType.ctUSBCmd;
                        command.USBData = new int[24];
                        command.USBData[0] = 18;
                        command.USBData[1] = 244;
                        command.USBData[2] = 24;
                        command.USBData[3] = 239;
                        command.USBData[4] = 252;
                        command.USBData[5] = 241;
                        command.USBData[6] = 8;
                        command.USBData[7] = 2;
                        command.USBData[8] = 1;
                        command.USBData[9] = 0;
                        command.USBData[10] = 0;
                        command.USBData[11] = 0;
                        command.USBData[12] = 0;
                        command.USBData[13] = 0;
                        command.USBData[14] = 0;
                        command.USBData[15] = 0;

                        cmdList.Add(command);
                        return cmdList;
                    }
                }
                else if (cmd[0] == "GetData")
                {
                    // GetData and DownloadFirmware are accepted but produce no packets.
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    return null;
                }
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // Asks for the byte-8 = 6 reply, which DecodeUSBMsg turns into the version and
                    // current-feedback strings; byte 1 is 241 here and 244 in relay packets.
                    if (args[1] == "GetAllVersionData")
                    {
                        CommandStructure command = new CommandStructure();
                        command.Type = CommandType.ctUSBCmd;
                        command.USBData = new int[24];
                        command.USBData[0] = 18;
                        command.USBData[1] = 241;
                        command.USBData[2] = 24;
                        command.USBData[3] = 239;
                        command.USBData[4] = 252;
                        command.USBData[5] = 241;
                        command.USBData[6] = 8;
                        command.USBData[7] = 2;
                        command.USBData[8] = 6;
                        command.USBData[9] = 255;
                        command.USBData[10] = 255;
                        command.USBData[11] = 255;
                        command.USBData[12] = 255;
                        command.USBData[13] = 255;
                        command.USBData[14] = 255;
                        command.USBData[15] = 255;

                        cmdList.Add(command);
                        return cmdList;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (args[1] == "Reset")
                    {
                        // The shadow is cleared before the packet is built, so bytes 9–12 below
                        // are zero, just as in ClearFault, but the earlier relay states are lost.
                        sw2 = 0;
                        sw3 = 0;
                        sw4 = 0;
                        sw5 = 0;
                        active = false;
                        CommandStructure command = new CommandStructure();
                        command.Type = CommandType.ctUSBCmd;
                        command.USBData = new int[24];
                        command.USBData[0] = 18;
                        command.USBData[1] = 244;
                        command.USBData[2] = 24;
                        command.USBData[3] = 239;
                        command.USBData[4] = 252;
                        command.USBData[5] = 241;
                        command.USBData[6] = 8;
                        command.USBData[7] = 2;
                        command.USBData[8] = 1;
                        command.USBData[9] = sw2;
                        command.USBData[10] = sw3;
                        command.USBData[11] = sw4;
                        command.USBData[12] = sw5;
                        command.USBData[13] = 0;
                        command.USBData[14] = 0;
                        command.USBData[15] = 0;

                        cmdList.Add(command);
                        return cmdList;
                    }
                }
                // Known kinds with an unknown subcommand, and unknown kinds, end here with no
                // packets.
                return null;
            }
            catch (Exception)
            {
                // Any parse or index error yields null, the same result as a command that needs no
                // packet.
                return null;
            }
        }
    }
}
