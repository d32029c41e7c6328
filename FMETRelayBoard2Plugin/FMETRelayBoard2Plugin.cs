/*
 * Drives a relay board over USB frames. CreateCommands turns text requests into 24-entry USB
 * frames, and DecodeUSBMsg turns the board's replies into pipe-terminated report strings. Both
 * methods share four cached relay bytes and an active flag. "Data" requests only edit the cached
 * bytes, and a later SetFault sends them to the board and arms the check. While the check is
 * armed, any relay-state reply that differs from the cache is reported as a relay error, and
 * ClearFault and Reset disarm the check, with Reset also emptying the cache.
 */
using System;
using System.Collections.Generic;


namespace VallaTor
{
    public class FMETRelayBoard2Plugin : HardwarePlugin
    {
          /// <summary>
          /// Cached relay bits, one bit per relay: sw5 holds relays 1–8, sw4 9–16, sw3 17–24 and
          /// sw2 25–32, with bit 0 being the lowest relay of each group. SetFault and Reset send
          /// them as bytes 9–12, sw2 first, and DecodeUSBMsg compares them with bytes 9–12 of
          /// relay-state replies.
          /// </summary>
          byte sw2 = 0, sw3 = 0, sw4 =0, sw5 = 0;
          /// <summary>
          /// Set by SetFault and cleared by ClearFault and Reset; DecodeUSBMsg can report a relay
          /// error only while this is true.
          /// </summary>
          bool active = false;
        public FMETRelayBoard2Plugin()
        {
            Name = "Relay Board 2 (FMET)";
            Description = "FMET Relay Board 2 module";
            Version = "1.0.0";
            PluginDetails = this;
            ModuleName = "Relay Board 2 (FMET)";
            Identifier = "8";
            PartNumber = 8;
            Filename = "";
            MaxChannels = 30; 
            ChannelName = "Relay#";
            ServerDescriptor = "ELTEVEL Gen1";
            SpecialFunction = "Main";
            // Names the two report channels DecodeUSBMsg writes: current feedback from version
            // replies and the relay-error flag from relay-state replies.
            AddChannelAssignmentName("CurrentFeedbackBoard#2", 1);
            AddChannelAssignmentName("RelayErrorBoard#2", 2);
            Initialize();
        }

        public override string DecodeUSBMsg(CommandStructure cmd)
        {
           
            string results;
            // Accepts only frames with this header, and byte 1 is not checked. Bytes 4 and 5 are
            // expected as 0xf1, 0xf9, the reverse of the order the outgoing frames below use, and
            // any other frame yields null.
            if (cmd.USBData[0] == 0x12 && cmd.USBData[2] == 0x18 && cmd.USBData[3] == 0xef && cmd.USBData[4] == 0xf1
                && cmd.USBData[5] == 0xf9)
            {
                // Byte 8 is the message kind: 0x06 answers GetAllVersionData, 0x04 signals
                // power-up and 0x01 echoes relay state.
                if (cmd.USBData[8] == 0x06)
                {
                    results = "Version:Relay Board 2 (FMET),N/A,RelayBoard2," + Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";
                    // Current is the big-endian 16-bit value in bytes 14–15 times 0.0125; for
                    // example bytes 0x01, 0x00 give 256 × 0.0125 = 3.2.
                    results += "Data:Relay Board 2 (FMET),CurrentFeedbackBoard#2," + Convert.ToString((Convert.ToDouble(cmd.USBData[14]) * 256.0 + Convert.ToDouble(cmd.USBData[15])) * 0.0125) + "|";
                    return results;
                } 
                else if (cmd.USBData[8] == 0x04)
                {
                    results = "PowerUp:Relay Board 2 (FMET)";
                    return results + "|";
                } 
                else if (cmd.USBData[8] == 0x01)
                {
                    // An error is flagged only when a fault is armed and at least one of the four
                    // echoed bytes differs from the cache. Otherwise the flag is reported as 0, so
                    // the 0x01 branch always returns a string.
                    if ((cmd.USBData[9] != sw2 || cmd.USBData[10] != sw3 || cmd.USBData[11] != sw4 || cmd.USBData[12] != sw5) && active)
                    {
                        results = "Data:Relay Board 2 (FMET),RelayErrorBoard#2,1|";
                        return results;
                    } else 
                         results = "Data:Relay Board 2 (FMET),RelayErrorBoard#2,0|";
                         return results;
                }
               
            }
            return null;
        }

        /// <summary>
        /// cmd[0] is the verb and cmd[1] a comma-separated argument list whose second field is the
        /// sub-command or channel. Returns null when nothing is to be sent, including for unknown
        /// verbs or sub-commands, and any parse error or missing argument is caught and also gives
        /// null.
        /// </summary>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> commands = new List<CommandStructure>();
            
            try
            {
                CommandStructure command;
                // Split before the verb is checked, so every verb, even GetData, needs cmd[1] or
                // the catch returns null.
                string[] subdata = cmd[1].Split(new char[] { ',' });
                // Expects three fields: the second is "Relay#n" and the third a number where 1 or
                // more turns the relay on. Only the cache changes and no frame is sent.
                if (cmd[0] == "Data")
                {
                    if (subdata.Length != 3)
                        return null;
                    string[] channel = subdata[1].Split(new char[] { '#' });
                    if (channel[0] != "Relay")
                        return null;
                    byte relay = 0;
                    // Without "#n" the relay number stays 0, so the shift count is -1, which C#
                    // masks to 31 for the int-promoted mask. The byte mask then becomes 0 and no
                    // bit changes, and relays above 32 match no branch and are likewise ignored.
                    if (channel.Length > 1)
                        relay = Convert.ToByte(channel[1]);

                    byte mask = 0x1;
                    if (relay <= 8)
                    {
                        mask <<= (relay - 1);
                        if (Convert.ToInt16(subdata[2]) >= 1)
                            sw5 |= mask;
                        else
                            sw5 &= (byte)~mask;
                    }
                    else if (relay <= 16)
                    {
                        // For example relay 10 gives mask 1 << 1 = 0x02 in sw4.
                        mask <<= (relay - 9);
                        if (Convert.ToInt16(subdata[2]) >= 1)
                            sw4 |= mask;
                        else
                            sw4 &= (byte)~mask;
                    }
                    else if (relay <= 24)
                    {
                        mask <<= (relay - 17);
                        if (Convert.ToInt16(subdata[2]) >= 1)
                            sw3 |= mask;
                        else
                            sw3 &= (byte)~mask;
                    }
                    else if (relay <= 32)
                    {
                        mask <<= (relay - 25);

                        if (Convert.ToInt16(subdata[2]) >= 1)
                        {
                            sw2 |= mask;
                        }
                        else
                            sw2 &= (byte)~mask;
                    }

                    return null;
                }
                else if (cmd[0] == "FMETControl")
                {
                    if (subdata[1] == "SetFault")
                    {
                        // Arms error checking and sends the cached pattern with byte 1 as 0xf4 and
                        // kind 0x01; bytes 16–23 stay 0 from array initialisation.
                        active = true;
                        command = new CommandStructure();
                        command.Type = CommandType.USB;
                        command.USBData = new int[24];
                        command.USBData[0] = 0x12;
                        command.USBData[1] = 0xf4;
                        command.USBData[2] = 0x18;
                        command.USBData[3] = 0xef;
                        command.USBData[4] = 0xF9;
                        command.USBData[5] = 0xF1;
                        command.USBData[6] = 0x08;
                        command.USBData[7] = 0x02;
                        command.USBData[8] = 0x01;
                        command.USBData[9] = sw2;
                        command.USBData[10] = sw3;
                        command.USBData[11] = sw4;
                        command.USBData[12] = sw5;
                        command.USBData[13] = 0x00;
                        command.USBData[14] = 0x00;//mA Data
                        command.USBData[15] = 0x00;//mA Data
                        commands.Add(command);
                        return commands;
                    }
                    else if (subdata[1] == "ClearFault")
                    {
                        // Disarms checking and sends all-zero relay bytes but keeps the cache, so
                        // a later SetFault resends the previous pattern.
                        active = false;
                        command = new CommandStructure();
                        command.Type = CommandType.USB;
                        command.USBData = new int[24];
                        command.USBData[0] = 0x12;
                        command.USBData[1] = 0xf4;
                        command.USBData[2] = 0x18;
                        command.USBData[3] = 0xef;
                        command.USBData[4] = 0xF9;
                        command.USBData[5] = 0xF1;
                        command.USBData[6] = 0x08;
                        command.USBData[7] = 0x02;
                        command.USBData[8] = 0x01;
                        command.USBData[9] = 0x00;
                        command.USBData[10] = 0x00;
                        command.USBData[11] = 0x00;
                        command.USBData[12] = 0x00;
                        command.USBData[13] = 0x00;
                        command.USBData[14] = 0x00;//mA Data
                        command.USBData[15] = 0x00;//mA Data
                        commands.Add(command);
                        return commands;
                    }
                }
                else if (cmd[0] == "GetData")
                {
                    return null;
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                    return null;
                }
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // Version request, with byte 1 as 0xf1, kind 0x06 and bytes 9–15 set to 0xff;
                    // the board's reply is decoded by the 0x06 branch of DecodeUSBMsg.
                    if (subdata[1] == "GetAllVersionData")
                    {
                        command = new CommandStructure();
                        command.Type = CommandType.USB;
                        command.USBData = new int[24];
                        command.USBData[0] = 0x12;
                        command.USBData[1] = 0xf1;
                        command.USBData[2] = 0x18;
                        command.USBData[3] = 0xef;
                        command.USBData[4] = 0xF9;
                        command.USBData[5] = 0xF1;
                        command.USBData[6] = 0x08;
                        command.USBData[7] = 0x02;
                        command.USBData[8] = 0x06;
                        command.USBData[9] = 0xff;
                        command.USBData[10] = 0xff;
                        command.USBData[11] = 0xff;
                        command.USBData[12] = 0xff;
                        command.USBData[13] = 0xff;
                        command.USBData[14] = 0xff;
                        command.USBData[15] = 0xff;
                        commands.Add(command);
                        return commands;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (subdata[1] == "Reset")
                    {
                        // Cache and flag are cleared first so the frame below carries zero relay
                        // bytes and later Data requests start from all relays off.
                        sw2 = 0;
                        sw3 = 0;
                        sw4 = 0;
                        sw5 = 0;
                        active = false;
                        command = new CommandStructure();
                        command.Type = CommandType.USB;
                        command.USBData = new int[24];
                        command.USBData[0] = 0x12;
                        command.USBData[1] = 0xf4;
                        command.USBData[2] = 0x18;
                        command.USBData[3] = 0xef;
                        command.USBData[4] = 0xF9;
                        command.USBData[5] = 0xF1;
                        command.USBData[6] = 0x08;
                        command.USBData[7] = 0x02;
                        command.USBData[8] = 0x01;
                        command.USBData[9] = sw2;
                        command.USBData[10] = sw3;
                        command.USBData[11] = sw4;
                        command.USBData[12] = sw5;
                        command.USBData[13] = 0x00;
                        command.USBData[14] = 0x00;//mA Data
                        command.USBData[15] = 0x00;//mA Data
                        commands.Add(command);
                        return commands;
                    }

                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
