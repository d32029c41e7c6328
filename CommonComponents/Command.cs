using System;

namespace VallaTor
{
    /// <summary>
    /// Command class provides all inter module command constant references
    /// </summary>
    public class Command
    {
        //module category values
        /// <summary>
        /// ELTEVEL module category
        /// </summary>
        public const int ELTEVEL_CATEGORY = 16;

        /// <summary>
        /// Main module category
        /// </summary>
        public const int MAIN_MODULE_CATEGORY = 31;

        //Main module commands
        /// <summary>
        /// Request Firmware version command (255, 242, x) - requires 1 arg - [0=>All, 1=>Main, 2=>Switch, 3=>DAC, 4=>Loads]
        /// </summary>
        public const int REQUEST_VERSION_COMMAND = 242;
        /// <summary>
        /// Reset command (255, 241, x) - requires 1 arg - [0=>CallBootLoader/Reset,1=>SoftReset,2=>SoftReset-FireInterlock,3=>HardReset]
        /// </summary>
        public const int RESET_COMMAND = 241;
        /// <summary>
        /// Request all switch status command (255, 250, 0) - requires 0 args
        /// </summary>
        public const int REQUEST_ALL_SWITCH_STATUS = 250;
        /// <summary>
        /// Request single switch status command (255, 251, 1) - requires 1 arg - [0-70] (0 is Emergency Stop)
        /// </summary>
        public const int REQUEST_SINGLE_SWITCH_STATUS = 251;
        /// <summary>
        /// Request last commanded DAC settings command (255, 252, 0) - requires 0 args [returns 255, 223, x, x, x] - 3 bytes of interlock affected mask
        /// </summary>
        public const int REQUEST_DAC_COMMAND = 252;
        /// <summary>
        /// Set DAC commands (255, 248, x) - variable-length args and return values depending on mode of operation
        /// </summary>
        public const int SET_DAC_COMMAND = 248;
        /// <summary>
        /// Set switch commands(255, 244, x) - variable-length args and return values depending on mode of operation
        /// </summary>
        public const int SET_SWITCH_COMMAND = 244;

        //defines for main module commands
        public const int NULL = 0;
        /// <summary>
        /// Same value as MESSAGE_FILLER, so a slot holding 255 cannot be told apart from filler by
        /// value alone.
        /// </summary>
        public const int EMPTY = 255;

        /// <summary>
        /// Argument values for REQUEST_VERSION_COMMAND, matching the order listed in its summary.
        /// </summary>
        public const int REQUEST_VERSION_ALL = 0;
        public const int REQUEST_VERSION_MAIN = 1;
        public const int REQUEST_VERSION_SWITCH = 2;
        public const int REQUEST_VERSION_DAC = 3;
        public const int REQUEST_VERSION_LOADS = 4;

        /// <summary>
        /// Shares the value 0 with REQUEST_VERSION_ALL; which one applies depends on the category
        /// the request is sent to.
        /// </summary>
        public const int REQUEST_VERSION_WAVEMAKER = 0;

        public const int SET_TRANSFER_TO_SDCARD = 229;
        
        /// <summary>
        /// WRITE_FILE and READ_FILE are argument values, while SEND_FIRMWARE and SET_TO_DOWNLOAD
        /// are given in hex beside the decimal command codes.
        /// </summary>
        public const int WRITE_FILE = 1;
        public const int READ_FILE = 0;
        public const int SEND_FIRMWARE = 0xAD;

        public const int CLOSE_FILE = 232;
        public const int SET_TO_DOWNLOAD = 0xAA;

        /// <summary>
        /// OK is 1 and ERROR is 0, so a reply byte of 0 reads as failure.
        /// </summary>
        public const int OK = 1;
        public const int ERROR = 0;

        /// <summary>
        /// WaveMaker module category commands
        /// </summary>
        public const int WAVEMAKER_CATEGORY = 17;

        /// <summary>
        /// Written in hex as 0xEE, which is 238, one below WAVEMAKER_LOOP_COMMAND at 239.
        /// </summary>
        public const int WAVEMAKER_COMMAND = 0xEE;

        //WaveMaker commands
        public const int CHANNEL_CONFIGURATION = 1;
        /// <summary>
        /// WaveMaker sub-commands are small indexes that go after the command byte, so they may
        /// overlap values used in other groups.
        /// </summary>
        public const int CHANGE_FREQUENCY = 3;
        public const int REQUEST_FREQUENCY = 4;

        public const int CHANNEL_DATA = 230;
        public const int WAVEMAKER_LOOP_COMMAND = 239;
		
        /// <summary>
        /// WAVEMAKER_OPEN_CLOSED_LOOP and WAVEMAKER_OPEN_LOOP are both 0, so the loop argument is 0
        /// for open and 1 for closed.
        /// </summary>
        public const int WAVEMAKER_OPEN_CLOSED_LOOP = 0;
        public const int WAVEMAKER_OPEN_LOOP = 0;
        public const int WAVEMAKER_CLOSED_LOOP = 1;

        /// <summary>
        /// Model parameter selectors numbered 1 to 4; 0 is not used in this group.
        /// </summary>
        public const int WAVEMAKER_PERCENT_LOAD = 1;
        public const int WAVEMAKER_GAIN = 2;
        public const int WAVEMAKER_START_ENGINE = 3;
        public const int WAVEMAKER_RESET_MODEL = 4;


        /// <summary>
        /// Shares the 24x command range with RESET_COMMAND 241 and REQUEST_VERSION_COMMAND 242.
        /// </summary>
        public const int REQUEST_ALL_LOADS_STATUS = 243;
        public const int CAN_DATALINK_CMD = 249;

        /// <summary>
        /// Sub-command codes for CAN_DATALINK_CMD.
        /// </summary>
        public const int ADD_PGN_TO_LIST = 0;
        public const int REMOVE_PGN_FROM_LIST = 1;
        public const int UPDATE_CAN_DATA = 2;
        public const int BROADCAST_CMD = 3;

        /// <summary>
        /// Options for BROADCAST_CMD; CLEAR_LIST at 1 has the same value as REMOVE_PGN_FROM_LIST
        /// because the two sets are read at different argument positions.
        /// </summary>
        public const int CLEAR_LIST = 1;
        public const int START_BROADCAST = 2;
        public const int STOP_BROADCAST = 3;
        public const int SET_BAUD_RATE = 4;

        //Cmd protocol ID's
        public const int ELTEVEL_PROTOCOL_ID = 0xD0;
        /// <summary>
        /// Protocol IDs run in sequence from 0xD0 through 0xD4, with PEAK_ADAPTER_PROTOCOL_ID last.
        /// </summary>
        public const int WAVEMAKER_PROTOCOL_ID_XMIT = 0xD1;
        public const int WAVEMAKER_PROTOCOL_ID_2ND = 0xD2;
        public const int FIRMWARE_DOWNLOAD_PROTOCOL_ID = 0xD3;

        //***These Module Id's ARE NOT used for PC <=> Module routing***/
        public const int WAVEMAKER_DEST_ADDR = 0x12;
        /// <summary>
        /// WaveMaker is 0x12, ELTEVEL is 0x11 and the PC source is 0x02.
        /// </summary>
        public const int ELTEVEL_DEST_ADDR = 0x11;
        public const int SRC_ADDR = 0x02;

        //PeakAdapter Command Defines
        public const int PEAK_ADAPTER_CATEGORY = 18;

        /// <summary>
        /// PEAK_ADAPTER_DEST_ADDR is decimal 19, which is 0x13, right after the WaveMaker
        /// destination 0x12.
        /// </summary>
        public const int PEAK_ADAPTER_PROTOCOL_ID = 0xD4;
        public const int PEAK_ADAPTER_DEST_ADDR = 19;

        public const int PEAK_CAN_MESSAGE_RCV = 1;
        /// <summary>
        /// Kept as a decimal string rather than a number, so comparisons against it are text
        /// comparisons.
        /// </summary>
        public const string PROPRIETARY_PGN_FILTER = "418377984";

        //ELTEVELGen1/Nexgen II can defines
        public const int LUISGEN1_CAN_PRIORITY = 24;
        /// <summary>
        /// Gen1 node addresses take 0xF1 to 0xF6; FMET boards continue from 0xF7, so the two ranges
        /// do not overlap.
        /// </summary>
        public const int LUISGEN1_PC_ADDR = 0x0F1 ;
        public const int LUISGEN1_PARENT_ADDR = 0xF2;
        public const int LUISGEN1_SIDECAR_ADDR = 0x0F5 ;
        public const int LUISGEN1_CHILD1_ADDR = 0x0F3;
        public const int LUISGEN1_CHILD2_ADDR = 0x0F4 ;
        public const int LUISGEN1_WAVEMAKER_ADDR = 0xF6 ;
        public const int LUISGEN1_PGN = 239;
        public const int LUISGEN1_SWITCH_COMMAND = 1;
        public const int LUISGEN1_DAC_COMMAND = 2;
        public const int LUISGEN1_SPEEDCONTROL_COMMAND = 3;
        public const int LUISGEN1_HWPOWEREDUP_COMMAND = 4;
        public const int LUISGEN1_RESET_COMMAND = 5;
        /// <summary>
        /// Argument values for LUISGEN1_RESET_COMMAND, not command codes; they reuse the numbers 1
        /// and 3.
        /// </summary>
        public const int LUISGEN1_SOFTRESET_COMMAND = 1;
        public const int LUISGEN1_HARDRESET_COMMAND = 3;
        public const int LUISGEN1_STATUSREQUEST_COMMAND = 6;
        public const int LUISGEN1_ADDRASSIGNMENT_COMMAND = 7;
        public const int LUISGEN1_CHANGECURRENTLIMIT_COMMAND = 8;
        /// <summary>
        /// Channel config is 81, change frequency is 80 and model is 89, well above the 1 to 8
        /// range of the other Gen1 commands.
        /// </summary>
        public const int LUISGEN1_CHANNELCONFIG_COMMAND = 81;
        public const int LUISGEN1_CHANGEFREQ_COMMAND = 80;
        public const int LUISGEN1_MODEL_COMMAND = 89;

        //FMET related defines
        public const int FMET_RAILCONTROLBOARD_ADDR = 0xF7;
        /// <summary>
        /// Six relay boards take consecutive addresses from 0xF8 to 0xFD.
        /// </summary>
        public const int FMET_RELAYBOARD1_ADDR = 0xF8;
        public const int FMET_RELAYBOARD2_ADDR = 0xF9;
        public const int FMET_RELAYBOARD3_ADDR = 0xFA;
        public const int FMET_RELAYBOARD4_ADDR = 0xFB;
        public const int FMET_RELAYBOARD5_ADDR = 0xFC;
        public const int FMET_RELAYBOARD6_ADDR = 0xFD;

        //bit wise relay faults
        public const byte FMET_ECM_ONLY_FAULT_RELAY = 0x80;
        /// <summary>
        /// Each fault uses a single bit, so several can be combined with OR and tested with AND;
        /// ECM only takes the top bit, 0x80.
        /// </summary>
        public const byte FMET_ECM_HARNESS_FAULT_RELAY = 0x01;
        public const byte FMET_HARNESS_ONLY_FAULT_RELAY = 0x02;
        public const byte FMET_VBATT_FAULT_RELAY = 0x04;
        public const byte FMET_GND_FAULT_RELAY = 0x08;
        public const byte FMET_FAULT1_FAULT_RELAY = 0x10;
        public const byte FMET_FAULT2_FAULT_RELAY = 0x20;
        public const byte FMET_OPEN_FAULT_RELAY = 0x40;

          /// <summary>
          /// This is a command code and uses the value 8, the same as the GND fault bit 0x08.
          /// </summary>
          public const byte FMET_SET_MAX_CURRENT = 8;
        /// <summary>
        /// One raw count is 0.0125 A, so a raw value of 80 gives 1.0 A.
        /// </summary>
        public const double FMET_CURRENT_SCALAR = 0.0125;
        //General command constants for Eltevel II functions
        /// <summary>
        /// Filler byte for command packet to present predefined length (currenlty 29bytes)
        /// </summary>
        public const int MESSAGE_FILLER = 255;

        /// <summary>
        /// End of packet data tag
        /// </summary>
        public const String END = "|";

        /// <summary>
        /// ACK Response mask for Event message (eD0) and inter module messages (eD1)
        /// Use when 2nd byte of command packet of above two eXX codes to sense ACK
        /// </summary>
        public const String ACK_PACKET_DATA = "ACK_PACKET_DATA";
        /// <summary>
        /// NAC Response mask for Event message (eD0) and inter module messages (eD1)
        /// Use when 2nd byte of command packet of above two eXX codes to sense NAC
        /// </summary>
        public const String NAC_PACKET_DATA = "NAC_PACKET_DATA";
    }
}
