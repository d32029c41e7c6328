/*
 * Acts as the plugin for a switch module. The constructor fills in its identity and channel fields
 * and then calls Initialize. DecodeUSBMsg turns two kinds of device reply, a version report and a
 * switch reading, into "Key:fields|" text, and gives null for anything else. CreateCommands goes
 * the other way: it reads a command kind from cmd[0] and a comma-separated target from cmd[1]. It
 * then builds one 8-value frame padded with 0xFF, or hands firmware download to
 * CreateFirmwarePackets. An unknown kind or a parse failure gives null.
 */
using System.Collections.Generic;
using System;

namespace VallaTor
{
    public class RelayAPlugin : HardwarePlugin
    {
        public RelayAPlugin()
        {
            // setting up plugin details :
            this.Name = "SwitchModule";
            this.Description = "Hardware Switch Module version A";  
            this.Version = "2.0.0";
            this.PluginDetails = this;     
            this.ModuleName = "SwitchModule";
            this.Identifier = "2";
            this.PartNumber = 32;
            this.Filename = "SW0.bin";
            this.MaxChannels = 160;
            this.ChannelName = "Switch#";
            // Initialize runs last, after every field above is assigned, so it sees the finished
            // values.
            this.Initialize();
        }
        #region Interpret UsbMsg
        /// <summary>
        /// A version reply is read from bytes 0 to 7 of cmd.USBData and a data reply from bytes 0
        /// to 3; both answers end in "|".
        /// </summary>
        public override string DecodeUSBMsg(CommandStructure cmd)
        {  
            string returnString;
            //Version msg received:  Version:RelayUnit#1,40,0,0.10
            if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xF2) && (cmd.USBData[3] <= 47) && (cmd.USBData[3] >= 32))
            {
                // The unit number is byte 2 divided by 40 with integer division, plus one, so 85
                // gives 2 + 1 = 3. Bytes 4 and 5 join high byte first, so 1 and 44 give 300. Bytes
                // 6 and 7 are printed with a dot between them.
                returnString = "Version:RelayUnit#"+ Convert.ToString(cmd.USBData[2] / 40 + 1)+","+ Convert.ToString(cmd.USBData[3])
                 +","+ Convert.ToString(cmd.USBData[4] * 256 + cmd.USBData[5])+","+ Convert.ToString(cmd.USBData[6])+"."+
                 Convert.ToString(cmd.USBData[7]);
                //Read Input msg received:  Data:SwitchModule,Switch#0
                return returnString + "|";

            }
            else  if ((cmd.USBData[0] == 0x10) && (cmd.USBData[1] == 0xFB))
            {
                // Byte 2 becomes the number after "Switch#" and byte 3 the trailing value, both
                // printed in decimal.
                returnString = "Data:SwitchModule,Switch#"+Convert.ToString(cmd.USBData[2])+ "," + Convert.ToString(cmd.USBData[3]);
                return returnString + "|";
            }
            return null;
        }
        #endregion
        #region Create USB Commands
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            try
            {
            List<CommandStructure> commands = new List<CommandStructure>();

            // cmd[1] must hold at least two comma-separated fields, as in "SwitchModule,Switch#5"; with
            // one field words[1] throws and the catch returns null.
            string[] words = cmd[1].Split(',');        //Check to see if a channel was passed or an array
            // For "Switch#5" nameParts is {"Switch","5"}; with no '#' there is one part and ch
            // stays 0 below.
            string[] nameParts = words[1].Split('#');
            if (words[1] == "")
                return null;

            byte ch = 0;

            // Convert.ToByte throws for text that is not a whole number from 0 to 255, such as
            // "Switch#300", and the catch then returns null.
            if (nameParts.Length > 1)
                ch = Convert.ToByte(nameParts[1]);


            //construct commands
            if (cmd[0] == "Data")
            {
                short condition = 0;

                // A third field is required, as in "SwitchModule,Switch#5,3". Any value above zero
                // gives condition 1, and zero or a negative number gives 0. A missing or
                // non-numeric field ends in the catch.
                if (Convert.ToInt16(words[2]) > 0)
                {
                    condition = 1;
                }

                CommandStructure temp = new CommandStructure();
                // Each frame built in this method holds eight shorts: the category, a command
                // code, up to two arguments, and 0xFF in the unused slots.
                temp.Data = new short[8];

                temp.Data[0] = Command.ELTEVEL_CATEGORY;
                temp.Data[1] = Command.SET_SWITCH_COMMAND;
                temp.Data[2] = ch;
                temp.Data[3] = condition;
                temp.Data[4] = 0xFF;
                temp.Data[5] = 0xFF;
                temp.Data[6] = 0xFF;
                temp.Data[7] = 0xFF;

                commands.Add(temp);

                return (commands);

            }
            else if (cmd[0] == "GetData")
            {
                CommandStructure temp = new CommandStructure();
                temp.Data = new short[8];

                temp.Data[0] = Command.ELTEVEL_CATEGORY;
                // 0xFB matches the reply code DecodeUSBMsg turns into "Data:SwitchModule" text.
                temp.Data[1] = Command.REQUEST_SINGLE_SWITCH_STATUS;
                temp.Data[2] = ch;
                temp.Data[3] = 0xFF;
                temp.Data[4] = 0xFF;
                temp.Data[5] = 0xFF;
                temp.Data[6] = 0xFF;
                temp.Data[7] = 0xFF;


                       commands.Add(temp);
                return (commands);
            }
            else if (cmd[0] == "DownloadFirmware")
            {
                CreateFirmwarePackets pkt = new CreateFirmwarePackets();
                // The firmware path gets the whole cmd array and the Filename set in the
                // constructor, and returns whatever list ProcessMsg builds.
                return pkt.ProcessMsg(cmd, Command.ELTEVEL_CATEGORY, Command.ELTEVEL_PROTOCOL_ID, 0x11, this.Filename);
            }
            else if (cmd[0] == "GetInfo")
            {
                // Any other GetInfo target falls through to the null at the end.
                if (words[1] == "GetAllVersionData")
                {
                    CommandStructure temp = new CommandStructure();
                    temp.Data = new short[8];

                    temp.Data[0] = Command.ELTEVEL_CATEGORY;
                    temp.Data[1] = Command.REQUEST_VERSION_COMMAND;
                    temp.Data[2] = Command.REQUEST_VERSION_SWITCH;
                    temp.Data[3] = 0xFF;
                    temp.Data[4] = 0xFF;
                    temp.Data[5] = 0xFF;
                    temp.Data[6] = 0xFF;
                    temp.Data[7] = 0xFF;

                  commands.Add(temp);
                    return (commands);
                }
            }
            else if (cmd[0] == "Control")
            {
                // Only "Reset" is recognised here; other Control targets also end in null.
                if (words[1] == "Reset")
                {
                    CommandStructure temp = new CommandStructure();
                    temp.Data = new short[8];

                    temp.Data[0] = Command.ELTEVEL_CATEGORY;
                    temp.Data[1] = Command.RESET_COMMAND;
                    temp.Data[2] = 0x02;
                    temp.Data[3] = 0xFF;
                    temp.Data[4] = 0xFF;
                    temp.Data[5] = 0xFF;
                    temp.Data[6] = 0xFF;
                    temp.Data[7] = 0xFF;


                      commands.Add(temp);

                    return (commands);
                }
            }
            // Unknown command kinds reach this line, so a null result can mean either an unhandled
            // command or a failed parse.
            return null;
            }
            catch(Exception) {
                return null;
            }
        }
        #endregion
    }
}
