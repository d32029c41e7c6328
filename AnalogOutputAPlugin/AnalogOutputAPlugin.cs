/*
 * Translates between text commands and fixed 8-slot packets for an analog output module registered
 * as a hardware plugin. CreateCommands splits a text command into its event type and a comma list,
 * reads the channel from the text after '#', and builds one packet per request, or hands firmware
 * downloads to CreateFirmwarePackets. DecodeUSBMsg turns reply bytes back into pipe-terminated
 * text. The 16-bit output value is sent as a high byte and a low byte, and it is read back from
 * reply bytes 3 and 4 in the same order.
 */
using System;
using System.Collections.Generic;
 
namespace VallaTor
{
    public class AnalogOutputAPlugin: HardwarePlugin
    {
        /// <summary>
        /// Fills in the identity and limits inherited from HardwarePlugin, then calls Initialize
        /// once every one of them has been assigned.
        /// </summary>
        public AnalogOutputAPlugin()
        {
            Name = "Analog Output";            
            Description = "Analog Output Module version A";             
            Version = "2.0.0";
            PluginDetails = this;
            ModuleName = "Analog Output";
            Identifier = "3";  
            PartNumber = 48;
            Filename = "DA0.bin";
            MaxChannels = 128;
            ChannelName = "Analog Output#"; //channel name.
            Initialize();
        }

        /// <summary>
        /// Reads cmd.USBData by fixed index, so a version reply must carry at least 8 bytes and a
        /// data reply at least 5. Returns null for any byte pattern it does not match, so callers
        /// can skip messages meant for other modules.
        /// </summary>
        public override String DecodeUSBMsg(CommandStructure cmd)
        {
            String tempString;

            //Decode version message
            if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xf2)
                 && (cmd.USBData[3] <= (3*16 + 15))
                 && (cmd.USBData[3] >= (3*16)))
            {
                // The module number is byte 2 divided by 32, plus one, so a byte value of 64 gives
                // module 3. Bytes 4 and 5 form one 16-bit number with byte 4 as the high part:
                // 0x01 and 0x2C give 300.
                tempString = "Version:AnalogOutput#" +
                    Convert.ToString((cmd.USBData[2] / 32) + 1) + "," +
                    Convert.ToString(cmd.USBData[3]) + "," +
                    Convert.ToString(cmd.USBData[4] * 256 + cmd.USBData[5]) + "," +
                    Convert.ToString(cmd.USBData[6]) + "." +
                    Convert.ToString(cmd.USBData[7]);

                return tempString + "|";
            }

            //Decode output data request msg
            if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xfc))
            {
                // Byte 2 is taken as the channel as is. Bytes 3 and 4 combine high-first into the
                // value, the reverse of the split made in the Data branch of CreateCommands.
                tempString = "Data:Analog Output,Analog Output#" + Convert.ToString(cmd.USBData[2]) + "," +
                             Convert.ToString(cmd.USBData[3] * 256 + cmd.USBData[4]);

                return tempString + "|";
            }
            return null;
        }

        /// <summary>
        /// cmd[0] names the event. cmd[1] is a comma list whose second field is a channel name such
        /// as "Analog Output#5". A short array, a bad number or a channel above 255 throws, and the
        /// catch below turns this into null, which is the same result as an unknown event.
        /// </summary>
        public override List<CommandStructure> CreateCommands(String[] cmd)
        {
            List<CommandStructure> instructions = new List<CommandStructure>();
            try
            {
                String[] textSplit, nameSplit;
                CommandStructure thisEntry;
                Int16 higherByte, lowerByte;
                Byte channelNum;

                textSplit = cmd[1].Split(',');
                nameSplit = textSplit[1].Split('#');
                // An empty name field stops processing for every event type, even those that do
                // not use a channel.
                if (textSplit[1] == "")
                    return null;
                channelNum = 0;
                // A name with no '#' leaves the channel at 0.
                if (nameSplit.Length > 1)
                    channelNum = Convert.ToByte(nameSplit[1]);

                //=======================================================================
                // Process Data event
                //=======================================================================

                if (cmd[0] == "Data")
                {
                    // Splits the requested value into two bytes. For 1000, the high byte is 1000 /
                    // 256 = 3 and the low byte is 1000 & 0xff = 232.
                    higherByte = Convert.ToInt16(Convert.ToInt32(textSplit[2]) / 256);
                    lowerByte = Convert.ToInt16(Convert.ToInt32(textSplit[2]) & 0xff);

                    thisEntry = new CommandStructure();
                    thisEntry.Data = new Int16[8];
                    thisEntry.Data[0] = Command.ELTEVEL_CATEGORY; //Reply
                    thisEntry.Data[1] = Command.SET_DAC_COMMAND; //DE
                    thisEntry.Data[2] = channelNum; //Channel number
                    thisEntry.Data[3] = 1;//Number of bytes walue
                    thisEntry.Data[4] = higherByte; //Higher byte
                    thisEntry.Data[5] = lowerByte; //Lower byte
                    thisEntry.Data[6] = 0xff; //blank for packing routine
                    thisEntry.Data[7] = 0xff; //blank for packing routine
                    instructions.Add(thisEntry);

                    return instructions;
                }
                //=======================================================================
                // Process GetData event
                //=======================================================================
                if (cmd[0] == "GetData")
                {
                    // Builds a request for the channel's current value; the reply is then read by
                    // the 0xfc branch of DecodeUSBMsg.
                    thisEntry = new CommandStructure();
                    thisEntry.Data = new Int16[8];
                    thisEntry.Data[0] = Command.ELTEVEL_CATEGORY; //Reply
                    thisEntry.Data[1] = Command.REQUEST_DAC_COMMAND; //DE
                    thisEntry.Data[2] = channelNum; //Channel number
                    thisEntry.Data[3] = 0xFF;//Padded
                    thisEntry.Data[4] = 0xff; //Padded
                    thisEntry.Data[5] = 0xff; //Padded
                    thisEntry.Data[6] = 0xff; //Padded
                    thisEntry.Data[7] = 0xff; //Padded

                    instructions.Add(thisEntry);

                    return instructions;
                }

                //=======================================================================
                // Process Download event
                //=======================================================================
                if (cmd[0] == "DownloadFirmware")
                {
                    
                    // Builds the whole packet list with CreateFirmwarePackets, passing this
                    // plugin's firmware Filename, and returns it without any packets built here.
                    CreateFirmwarePackets firmwarePackets = new CreateFirmwarePackets();
                    return firmwarePackets.ProcessMsg(cmd,Command.ELTEVEL_CATEGORY, Command.ELTEVEL_PROTOCOL_ID,
                                                        17, Filename);
                }
                //=======================================================================
                // Process Get Info event
                //=======================================================================
                if (cmd[0] == "GetInfo")
                {
                    // Any other GetInfo field falls through to the final return null.
                    if (textSplit[1] == "GetAllVersionData")
                    {
                        thisEntry = new CommandStructure();
                        thisEntry.Data = new Int16[8];
                        thisEntry.Data[0] = Command.ELTEVEL_CATEGORY; //Reply
                        thisEntry.Data[1] = Command.REQUEST_VERSION_COMMAND; //INF
                        thisEntry.Data[2] = Command.REQUEST_VERSION_DAC; //Input channel number
                        thisEntry.Data[3] = 0xff; //blank for packing routine
                        thisEntry.Data[4] = 0xff; //blank for packing routine
                        thisEntry.Data[5] = 0xff; //blank for packing routine
                        thisEntry.Data[6] = 0xff; //blank for packing routine
                        thisEntry.Data[7] = 0xff; //blank for packing routine
                        instructions.Add(thisEntry);

                        return instructions;
                    }
                }
                //=======================================================================
                // Process Control event
                //=======================================================================
                if (cmd[0] == "Control")
                {
                    // Only "Reset" is recognised; any other Control field also ends in null.
                    if (textSplit[1] == "Reset")
                    {
                        thisEntry = new CommandStructure();
                        thisEntry.Data = new Int16[8];
                        thisEntry.Data[0] = Command.ELTEVEL_CATEGORY; //Reply
                        thisEntry.Data[1] = Command.RESET_COMMAND; //CTL
                        thisEntry.Data[2] = 3; //Input channel number
                        thisEntry.Data[3] = 0xff; //blank for packing routine
                        thisEntry.Data[4] = 0xff; //blank for packing routine
                        thisEntry.Data[5] = 0xff; //blank for packing routine
                        thisEntry.Data[6] = 0xff; //blank for packing routine
                        thisEntry.Data[7] = 0xff; //blank for packing routine
                        instructions.Add(thisEntry);

                        return instructions;
                    }
                }
                // Reached for an unknown event or an unmatched sub-field; callers must treat null
                // as "no packets".
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


    }
}
