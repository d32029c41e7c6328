/*
 * Turns text commands for the FMET control board into fixed-layout USB packets, and turns the
 * board's USB replies back into text. CreateCommands reads a category from cmd[0] and a
 * comma-separated action from cmd[1]. It fills the first 16 entries of a 24-entry int array and
 * returns it in a one-item list, or returns null when nothing matches or parsing throws. The sw2
 * to sw5 fields keep fault relay selections between calls, so SetFault, ClearFault and Reset
 * depend on what earlier calls left there. DecodeUSBMsg recognises the version reply and the
 * firmware-download entry reply by their header and response bytes.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class FMETControlBoardPlugin : HardwarePlugin 
    {
        /// <summary>
        /// These fields hold the fault relay state sent in packet bytes 9 to 12, and it persists
        /// across CreateCommands calls. In this class SetFault builds sw2, while sw3, sw4 and sw5
        /// are only ever assigned zero, by Reset.
        /// </summary>
        private byte sw2 = 0;
        private byte sw3 = 0;
        private byte sw4 = 0;
        private byte sw5 = 0;

        public FMETControlBoardPlugin()
        {
            Name = "Control Board (FMET)";
            Description = "FMET Control Board module";
            Version = "1.0.0";
            PluginDetails = this;

            ModuleName = "Control Board (FMET)";
            // PartNumber is parsed from the Identifier string, so the two must stay in step: "8"
            // gives 8, and a non-numeric identifier would throw in the constructor.
            Identifier = "8";
            PartNumber = Convert.ToInt16(Identifier);
            Filename = "";
            MaxChannels = 0;
            ChannelName = "";
            ServerDescriptor = "ELTEVEL Gen1";
            SpecialFunction = "Main";

            // This registers the same string that CreateCommands matches in words[1] under the
            // Data category.
            AddChannelAssignmentName("SetMaxCurrent", 1);
        }

        /// <summary>
        /// Returns a pipe-terminated text record for the two recognised replies and null for
        /// anything else. It reads entries up to index 11 without a catch, so a shorter USBData
        /// array throws IndexOutOfRangeException to the caller.
        /// </summary>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {
            string channelData;
            // The header match skips byte 1; entries 0 and 2 to 5 must all match before byte 8 is
            // read as the response code.
            if ((cmd.USBData[0] == GlobalConst.TARGET_ID) && (cmd.USBData[2] == GlobalConst.SOURCE_ID) && (cmd.USBData[3] == GlobalConst.PORT_ID_LO) && (cmd.USBData[4] == GlobalConst.PORT_ID_HI) && (cmd.USBData[5] == GlobalConst.PRODUCT_ID))
            {
                //byte USB response to query of pic chip application version
                if (cmd.USBData[8] == GlobalConst.ELTEVEL_WIRED_COMM_GET_ALL_VERSION_DATA_SUCCESS)
                {
                    // Bytes 10 and 11 are printed as decimal numbers joined by a dot, so 2 and 15
                    // give "Version:Control Board (FMET),N/A,ControlBoard,2.15|".
                    channelData = "Version:" + "Control Board (FMET)" + "," + "N/A,ControlBoard,"
                        + Convert.ToString(cmd.USBData[10]) + "." + Convert.ToString(cmd.USBData[11]) + "|";
                    return channelData;
                }

                if (cmd.USBData[8] == GlobalConst.ENTER_FWDL_SUCCESS)
                {
                    channelData = "PowerUp:" + "Control Board (FMET)" + "|";
                    return channelData;
                }


            }

            return null;
        }

        /// <summary>
        /// words[1] is the action and words[2] onward are its arguments; words[0] is never read.
        /// Entries 16 to 23 of every packet stay zero.
        /// </summary>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> commandArray = new List<CommandStructure>();

            // The catch at the end swallows any exception here and returns null, such as a short
            // cmd or words array, a non-numeric current or an Int16 overflow.
            try
            {
                string[] words = cmd[1].Split(',');

                if (cmd[0] == "Data")
                {
                    if (words[1] == "SetMaxCurrent")
                    {
                        // Convert.ToInt16 rounds the quotient to the nearest whole number with
                        // ties to even, so 2.5 becomes 2. It throws outside -32768 to 32767.
                        int newLimit = Convert.ToInt16( Convert.ToDouble(words[2]) / Command.FMET_CURRENT_SCALAR);

                        CommandStructure payload = new CommandStructure();
                        payload.Type = CommandType.ELTEVEL_DATA_FORMAT;
                        payload.USBData = new int[24]; // resize
                        payload.USBData[0] = GlobalConst.TARGET_ID;
                        payload.USBData[1] = GlobalConst.PORT_ID_LO + 5;
                        payload.USBData[2] = GlobalConst.SOURCE_ID_UIS;
                        payload.USBData[3] = GlobalConst.PORT_MISC_ID_LO;
                        payload.USBData[4] = GlobalConst.PORT_MISC_ID_HIGH;
                        payload.USBData[5] = GlobalConst.PORT_MISC_DATA;
                        payload.USBData[6] = 8; // length
                        payload.USBData[7] = 2;
                        payload.USBData[8] = Command.FMET_SET_MAX_CURRENT;
                        // The limit goes out high byte first, so 1234 (0x04D2) gives 4 in entry 9
                        // and 210 in entry 10.
                        payload.USBData[9] = newLimit >> 8; // MSB max current limit
                        payload.USBData[10] = newLimit & 0xFF; // LSB max current limit
                        payload.USBData[11] = 0xFF;
                        payload.USBData[12] = 0xFF;
                        payload.USBData[13] = 0xFF;
                        payload.USBData[14] = 0xFF;
                        payload.USBData[15] = 0xFF;
                        commandArray.Add(payload);
                        return commandArray;
                    }
                }

                if (cmd[0] == "FMETControl")
                {
                    if (words[1] == "SetFault")
                    {
                        // Fewer than three words return null here. A three-word command passes
                        // this check but throws on words[3] below, and the catch also returns
                        // null, so both the fault word and the group word are needed.
                        if (words.Length < 3)
                            return null;

                        // words[3] picks the relay group and overwrites sw2. An unrecognised group
                        // leaves sw2 as the previous SetFault left it, and the fault bit below is
                        // ORed onto that old value. For example, SetFault with Open and ECM, then
                        // with GND and an unknown group, sends the ECM, Open and GND bits together
                        // until Reset.
                        switch (words[3])
                        {
                            case "ECM":
                                sw2 = Command.FMET_ECM_ONLY_FAULT_RELAY;
                                break;
                            case "Both":
                                sw2 = Command.FMET_ECM_HARNESS_FAULT_RELAY;
                                break;
                            case "Harness":
                                sw2 = Command.FMET_HARNESS_ONLY_FAULT_RELAY;
                                break;
                        }

                        switch (words[2])
                        {
                            case "Open":
                                sw2 |= Command.FMET_OPEN_FAULT_RELAY;
                                break;
                            case "VBATT":
                                sw2 |= Command.FMET_VBATT_FAULT_RELAY;
                                break;
                            case "GND":
                                sw2 |= Command.FMET_GND_FAULT_RELAY;
                                break;
                            case "Fault 1":
                                sw2 |= Command.FMET_FAULT1_FAULT_RELAY;
                                break;
                            case "Fault 2":
                                sw2 |= Command.FMET_FAULT2_FAULT_RELAY;
                                break;
                            // An unknown fault word returns no packet, but the relay switch above
                            // has already changed sw2, and sw2 keeps that value.
                            default:
                                return null;
                        }

                        CommandStructure payload = new CommandStructure();

                        payload.Type = CommandType.ELTEVEL_DATA_FORMAT;
                        payload.USBData = new int[24]; // resize
                        payload.USBData[0] = GlobalConst.TARGET_ID;
                        payload.USBData[1] = GlobalConst.PORT_ID_LO + 5;
                        payload.USBData[2] = GlobalConst.SOURCE_ID_UIS;
                        payload.USBData[3] = GlobalConst.PORT_MISC_ID_LO;
                        payload.USBData[4] = GlobalConst.PORT_MISC_ID_HIGH;
                        payload.USBData[5] = GlobalConst.PORT_MISC_DATA;
                        payload.USBData[6] = 0x08;
                        payload.USBData[7] = 0x02;
                        payload.USBData[8] = 0x01;      //Fault enable and fault data all in bytes 9-13
                        payload.USBData[9] = sw2;
                        payload.USBData[10] = sw3;
                        payload.USBData[11] = sw4;
                        payload.USBData[12] = sw5;
                        payload.USBData[13] = 0x00;     //Delay time
                        payload.USBData[14] = 0x00;     //Test duration
                        payload.USBData[15] = 0x00;     //Spare
                        commandArray.Add(payload);
                        return commandArray;
                    } 

                    if (words[1] == "ClearFault")
                    {
                        CommandStructure payload = new CommandStructure();

                        payload.Type = CommandType.ELTEVEL_DATA_FORMAT;
                        payload.USBData = new int[24]; // resize
                        payload.USBData[0] = GlobalConst.TARGET_ID;
                        payload.USBData[1] = GlobalConst.PORT_ID_LO + 5;
                        payload.USBData[2] = GlobalConst.SOURCE_ID_UIS;
                        payload.USBData[3] = GlobalConst.PORT_MISC_ID_LO;
                        payload.USBData[4] = GlobalConst.PORT_MISC_ID_HIGH;
                        payload.USBData[5] = GlobalConst.PORT_MISC_DATA;
                        payload.USBData[6] = 0x08;
                        payload.USBData[7] = 0x02;
                        payload.USBData[8] = 0x01;      //Fault enable and fault data all in bytes 9-13
                        // Clearing sends all-zero fault bytes but leaves sw2 to sw5 unchanged; only
                        // Reset zeroes them, before it sends its packet.
                        payload.USBData[9] = 0x00;
                        payload.USBData[10] = 0x00;
                        payload.USBData[11] = 0x00;
                        payload.USBData[12] = 0x00;
                        payload.USBData[13] = 0x00;     //Delay time
                        payload.USBData[14] = 0x00;     //Test duration
                        payload.USBData[15] = 0x00;     //Spare
                        commandArray.Add(payload);
                        return commandArray;
                    }
                }
                else if (cmd[0] == "GetData")
                {
                }
                else if (cmd[0] == "DownloadFirmware")
                {
                }
                else if (cmd[0] == "GetInfoNoWait")
                {
                    // The reply to this query is turned into text by DecodeUSBMsg when its byte 8
                    // equals ELTEVEL_WIRED_COMM_GET_ALL_VERSION_DATA_SUCCESS.
                    if (words[1] == "GetAllVersionData")
                    {
                        CommandStructure payload = new CommandStructure();
                        payload.Type = CommandType.ELTEVEL_DATA_FORMAT;
                        payload.USBData = new int[24]; // resize
                        payload.USBData[0] = GlobalConst.TARGET_ID;
                        // This query puts PORT_ID_LO + 2 in entry 1, where the other packets use
                        // PORT_ID_LO + 5, and uses code 0x06 in entry 8.
                        payload.USBData[1] = GlobalConst.PORT_ID_LO + 2;
                        payload.USBData[2] = GlobalConst.SOURCE_ID_UIS;
                        payload.USBData[3] = GlobalConst.PORT_MISC_ID_LO;
                        payload.USBData[4] = GlobalConst.PORT_MISC_ID_HIGH;
                        payload.USBData[5] = GlobalConst.PORT_MISC_DATA;
                        payload.USBData[6] = 0x08;
                        payload.USBData[7] = 0x02;
                        payload.USBData[8] = 0x06;
                        payload.USBData[9] = 0xFF;
                        payload.USBData[10] = 0xFF;
                        payload.USBData[11] = 0xFF;
                        payload.USBData[12] = 0xFF;
                        payload.USBData[13] = 0xFF;
                        payload.USBData[14] = 0xFF;
                        payload.USBData[15] = 0xFF;
                        commandArray.Add(payload);
                        return commandArray;
                    }
                }
                else if (cmd[0] == "Control")
                {
                    if (words[1] == "Reset")
                    {
                        // The state is zeroed before the packet is built, so this packet carries
                        // zero fault bytes. A later SetFault with an unrecognised group word then
                        // starts from zero instead of an older selection.
                        sw2 = 0;
                        sw3 = 0;
                        sw4 = 0;
                        sw5 = 0;

                        CommandStructure payload = new CommandStructure();

                        payload.Type = CommandType.ELTEVEL_DATA_FORMAT;
                        payload.USBData = new int[24]; // resize
                        payload.USBData[0] = GlobalConst.TARGET_ID;
                        payload.USBData[1] = GlobalConst.PORT_ID_LO + 5;
                        payload.USBData[2] = GlobalConst.SOURCE_ID_UIS;
                        payload.USBData[3] = GlobalConst.PORT_MISC_ID_LO;
                        payload.USBData[4] = GlobalConst.PORT_MISC_ID_HIGH;
                        payload.USBData[5] = GlobalConst.PORT_MISC_DATA;
                        payload.USBData[6] = 0x08;
                        payload.USBData[7] = 0x02;
                        payload.USBData[8] = 0x01;      //Fault enable and fault data all in bytes 9-13
                        payload.USBData[9] = sw2;
                        payload.USBData[10] = sw3;
                        payload.USBData[11] = sw4;
                        payload.USBData[12] = sw5;
                        payload.USBData[13] = 0x00;     //Delay time
                        payload.USBData[14] = 0x00;     //Test duration
                        payload.USBData[15] = 0x00;     //Spare
                        commandArray.Add(payload);
                        return commandArray;
                    }
                }
                // This line is reached for unknown categories, for the empty GetData and
                // DownloadFirmware branches and for any unmatched action word. That includes a
                // Data action other than SetMaxCurrent, which passes through the FMETControl chain
                // without a match.
                return null;
            }
            catch (Exception)
            {
                // The exception detail is discarded, so callers cannot tell bad input from an
                // unmatched command: both give null.
                return null;
            }
        }
    }
}
