/*
 * Builds USB command packets for a resistive load module and turns its replies back into text.
 * Incoming eight-byte frames go through DecodeUSBMsg, which produces pipe-terminated version or
 * data mux strings. ConvertDataMuxData then expands a data mux string into one on/off entry per
 * channel. CreateCommands parses a text command into eight-short packets and hands firmware
 * downloads to CreateFirmwarePackets. Channels come in groups of 36, and the group offset byte
 * links requests and replies.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VallaTor
{
    public class LoadIndicatorAPlugin : HardwarePlugin
    {
        public LoadIndicatorAPlugin()
        {
            // Name becomes the first field of every DataMux reply built below.
            this.Name = "ResistiveLoadAPlugin";
            this.Description = "Resistive Load Module version A";
            this.Version = "2.0.0";
            this.PluginDetails = this;
            this.ModuleName = "Resistive Load";
            this.Identifier = "5";

            this.PartNumber = 64;
            this.Filename = "LD0.bin";
            // The 72 channels form two groups of 36, matching the offsets CreateCommands chooses.
            this.MaxChannels = 72;
            this.ChannelName = "Resistive Load#";

            this.Initialize();
        }

        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            string reply;
            StringBuilder msgTemp;

            // A version frame is matched only when byte 3 lies between 0x40 and 0x4F; other
            // 0x10,0xF2 frames fall through.
            if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xF2) && cmd.USBData[3] <= 0x4F && cmd.USBData[3] >= 0x40) // Version Data 
            {
                // The group number is byte 2 divided by 36, plus one, so 0 gives 1 and 0x24 gives
                // 2. Bytes 4 and 5 combine high-first: 0x01,0x02 gives 258. Bytes 6 and 7 become
                // major.minor.
                reply = "Version:ResistiveLoad#" + Convert.ToString((cmd.USBData[2] / 0x24) + 1) + "," + Convert.ToString(cmd.USBData[3])
                + "," + Convert.ToString((cmd.USBData[4] * 0x100) + (cmd.USBData[5]))
                + "," + Convert.ToString(cmd.USBData[6])
                + "." + Convert.ToString(cmd.USBData[7]);

                return reply + "|";
            }
            else
            if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xF3))
            {
                msgTemp = new StringBuilder();
                msgTemp.Append("DataMux:");

                 // The output reads "DataMux:" + Name + bytes 2 to 7. Split on commas, field 1 is
                 // byte 2, the group offset, and fields 2 to 6 are bytes 3 to 7, the channel bits.
                 reply = this.Name + "," +
                Convert.ToString(cmd.USBData[2]) + "," +
                Convert.ToString(cmd.USBData[3]) + "," +
                Convert.ToString(cmd.USBData[4]) + "," +
                Convert.ToString(cmd.USBData[5]) + "," +
                Convert.ToString(cmd.USBData[6]) + "," +
                Convert.ToString(cmd.USBData[7]);

                msgTemp.Append(reply);
                msgTemp.Append("|");
                return msgTemp.ToString();
            }
            else
            {
                // Any other frame yields null.
                return null;
            }
        }

        public override string ConvertDataMuxData(string data)
        {
            int X = 0;
            StringBuilder TempString = new StringBuilder();
            string[] fields = data.Split(',');
            if (fields.Length < 2)
                return "";
            // K starts at offset + 1 and X is the last channel to emit: offset 0 gives channels 1
            // to 36, and offset 36 gives channels 37 to 72.
            int K = System.Convert.ToInt16(fields[1]) + 1;
            if (K == 1)
            {
                X = 0x24;
            }

            if (K == 37)
            {
                X = 72;
            }

            if (K == 73)
            {
                X = 108;
            }

            if (K == 109)
            {
                X = 144;
            }

            // Five bytes hold 40 bits, but the cap stops after 36. For offset 0, fields 2 to 5
            // cover channels 1 to 32 and bits 0 to 3 of field 6 cover channels 33 to 36.
            for (int i = 2; i < 7; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Bits are read least significant first, so a byte 0x05 makes the first
                    // channel 1, the next 0 and the third 1.
                    int x = (Convert.ToInt32(fields[i]) >> j) & 1;
                    TempString.Append("Resistive Load,Resistive Load#" + Convert.ToString(K) + "," + Convert.ToString(x) + ";");
                    K++;
                    if (K > (X))
                        break;
                }
            }
            return TempString.ToString();
        }

        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
           
            try
            {
                List<CommandStructure> commandCollection = new List<CommandStructure>();
                CommandStructure cs;

                short Offset = 0;

                // Field 1 of cmd[1] holds either a channel name such as "Resistive Load#40" or a
                // keyword such as "Reset". The digits after '#' are the channel.
                string[] fields = cmd[1].Split(',');
                string[] nameParts = fields[1].Split('#');

                if (fields[1] == "")
                    return null;

                byte ch = 0;
                // Non-numeric text or a value above 255 throws here, which the catch turns into
                // null.
                if (nameParts.Length > 1)
                    ch = Convert.ToByte(nameParts[1]);

                // Channels up to 36 use offset 0 and channels 37 to 72 use offset 36; channels
                // above 72 keep offset 0.
                if (ch <= 36)
                {
                    Offset = 0;
                }
                else if (ch > 36 && ch <= 0x48)
                {
                    Offset = 36;
                }

                // The offset chooses which 36-channel group the status request covers. Unused
                // bytes are padded with 0xFF.
                if (cmd[0] == "GetDataBroadcast")
                {
                    cs = new CommandStructure();
                    cs.Data = new short[8];
                    cs.Data[0] = Command.ELTEVEL_CATEGORY;
                    cs.Data[1] = Command.REQUEST_ALL_LOADS_STATUS;
                    cs.Data[2] = Offset;
                    cs.Data[3] = 0xFF;
                    cs.Data[4] = 0xFF;
                    cs.Data[5] = 0xFF;
                    cs.Data[6] = 0xFF;
                    cs.Data[7] = 0xFF;

                    commandCollection.Add(cs);
                    return commandCollection;
                }

                if (cmd[0] == "DownloadFirmware")
                {
                    CreateFirmwarePackets FW = new CreateFirmwarePackets();
                    // Packet building for firmware is delegated, passing the module's category,
                    // protocol id and Filename.
                    return FW.ProcessMsg(cmd, Command.ELTEVEL_CATEGORY, Command.ELTEVEL_PROTOCOL_ID, 17, this.Filename);
                }

                if (cmd[0] == "GetInfo")
                {
                    if (fields[1] == "GetAllVersionData")
                    {
                        cs = new CommandStructure();
                        cs.Data = new short[8];
                        cs.Data[0] = Command.ELTEVEL_CATEGORY;
                        cs.Data[1] = Command.REQUEST_VERSION_COMMAND;
                        cs.Data[2] = Command.REQUEST_VERSION_LOADS;
                        cs.Data[3] = 0xFF;
                        cs.Data[4] = 0xFF;
                        cs.Data[5] = 0xFF;
                        cs.Data[6] = 0xFF;
                        cs.Data[7] = 0xFF;
                        commandCollection.Add(cs);
                        return commandCollection;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (fields[1] == "Reset")
                    {
                        cs = new CommandStructure();
                        cs.Data = new short[8];
                        cs.Data[0] = Command.ELTEVEL_CATEGORY;
                        cs.Data[1] = Command.RESET_COMMAND;
                        cs.Data[2] = 0x04;
                        cs.Data[3] = 0xFF;
                        cs.Data[4] = 0xFF;
                        cs.Data[5] = 0xFF;
                        cs.Data[6] = 0xFF;
                        cs.Data[7] = 0xFF;
                        commandCollection.Add(cs);
                        return commandCollection;
                    }              
                }
                // Unrecognised commands, or GetInfo and Control with other keywords, return null.
                return null;
            }
            catch(Exception)
            {
                // Any failure returns null instead of throwing, for example cmd with fewer than
                // two entries or cmd[1] with no comma.
                return null;
            }
        }
    }
}
