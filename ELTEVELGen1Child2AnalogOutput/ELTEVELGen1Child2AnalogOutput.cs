using System;
using System.Collections.Generic;

namespace VallaTor {
    public class ELTEVELGen1Child2AnalogOutput : HardwarePlugin{
        public ELTEVELGen1Child2AnalogOutput() {
            //Need to define items that will show up in application
            this.Name = "Child 2 Analog Output (ELTEVELGen1)";
            this.Description = "ELTEVEL Gen1 Child 2 Analog Output Module";
            this.Version = "1.0.0";
            this.PluginDetails = this;
            //The items below are not saved in the application: usually just internal settings
            this.ModuleName = "Child 2 Analog Output (ELTEVELGen1)";
            this.Identifier = "9";
            this.PartNumber = 0;
            this.Filename = "";
            this.MaxChannels = 32;
            this.ChannelName = "Analog Output#";
            //A description/version number pair that you create and provide to your hardware. 
            //This association can be resolved inside your plug in DLL to handle changes in data formats.
            this.ServerDescriptor = "ELTEVEL Gen1";
            Initialize();
        }//Constructor 

        
        /// <summary>
        /// Builds the USB command packets for the given request
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public override List <CommandStructure> CreateCommands(String[] cmd){
            List <CommandStructure> commandBuffer = new List <CommandStructure>();
            try{
                // cmd[1] is a comma list: field 1 is the channel name with "#" and a channel
                // number, and field 2 is the value.
                String[] cmdParams = cmd[1].Split(',');
                String[] channelInfo = cmdParams[1].Split('#');
                // An empty channel field means there is nothing to send, so no packet is built.
                if (cmdParams[1]=="") return null;
  
                Byte  channel = 0;
                // Without a "#" part the channel number stays 0. Convert.ToByte throws above 255,
                // and that reaches the catch.
                if (channelInfo.Length > 1) channel = Convert.ToByte(channelInfo[1]);//channel number!
                
                if (cmd[0] == "Data") {// number of entries per device
                    //Need to provide formatted stream for a specific module for the ELTEVELGen1 Format
                    //Split 12 bit data into high and low bytes
                    Int16 levelHigh = Convert.ToInt16(Convert.ToInt32(cmdParams[2]) / 256);
                    Int16 levelLow = Convert.ToInt16(Convert.ToInt32(cmdParams[2]) & (0xFF));
                    
                    CommandStructure Buffer = new CommandStructure();
                        Buffer.Type = CommandType.WRITE;
                        // The packet is 24 entries long. Only entries 0 to 15 are set here, and
                        // the rest stay 0.
                        Buffer.USBData = new int[24];
                        Buffer.USBData[0] = 18; 
                        Buffer.USBData[1] = 0xF8; 
                        Buffer.USBData[2] = Command.LUISGEN1_CAN_PRIORITY;
                        Buffer.USBData[3] = Command.LUISGEN1_PGN;
                        Buffer.USBData[4] = Command.LUISGEN1_CHILD2_ADDR;
                        Buffer.USBData[5] = Command.LUISGEN1_PC_ADDR;
                        Buffer.USBData[6] = 8; 
                        Buffer.USBData[7] = 2; 
                        Buffer.USBData[8] = Command.LUISGEN1_DAC_COMMAND;
                        // The channel number and the two value bytes sit at fixed offsets 9, 10
                        // and 11 after the header bytes.
                        Buffer.USBData[9] = channel;
                        Buffer.USBData[10] = levelHigh;
                        Buffer.USBData[11] = levelLow;
                        Buffer.USBData[12] = 1;
                        Buffer.USBData[13] = 0;
                        Buffer.USBData[14] = 0;
                        Buffer.USBData[15] = 0;
                    commandBuffer.Add(Buffer);
                    

                    return (commandBuffer);
                } else if (cmd[0] == "GetData") {
                    return null;//doesn't support polling
  
                } else if (cmd[0] == "DownloadFirmware") {
                    return null;//doesn't yet support downloading
                    
                } else if (cmd[0] == "GetInfo") {
                    if (cmdParams[1] == "GetAllVersionData") {
                        return null;//VERSION INFO not yet implemented
                    }
                } else if (cmd[0] == "Control"){
                    if (cmdParams[1]=="Reset"){
	                    return null;//RESET not yet implemented
                    };
                }
                
                // Unknown command types and unmatched GetInfo or Control requests also end up here
                // with no packets.
                return null; //if no options have been matched yet, return null
            } catch(Exception){
                return null;//if any of the handler fail, return null
            }//catch


        }//CreateCommands
    }//class
}//namespace
