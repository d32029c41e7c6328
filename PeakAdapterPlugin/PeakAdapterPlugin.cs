/*
 * Keeps a list of PGN definitions built from text commands and uses it to turn incoming USB
 * messages into parameter value strings. CreateCommands handles "PGNData" commands that add,
 * remove or clear PGNs in pgnlist. CreateReturnMessage reads that list later to match a message ID
 * and extract each parameter's scaled value. Only USB messages whose first byte is 0x12 are
 * decoded. Command parsing returns no commands and swallows every failure.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    public class PeakAdapterPlugin : HardwarePlugin
    {
        /// <summary>
        /// Shared state: written by CreateCommands, read on every decoded message.
        /// </summary>
        private List<PGN> pgnlist = new List<PGN>();

        public PeakAdapterPlugin()
		{
            Name = "PeakAdapterPlugin";
            Description = "Peak Adapter Plugin for CAN communications";
            Version = "1.0.0";
            PluginDetails = this;
            Type = PluginType.PEAKADAPTERPLUGIN;
            ModuleName = "PeakAdapterPlugin";
            Identifier = "1";
            PartNumber = 16;
            Filename = "";
            MaxChannels = 0;
		    ChannelName = "";
		    Initialize();
		}

		/// <summary>
		/// Returns null for any other first byte.
		/// </summary>
		public override String DecodeUSBMsg(CommandStructure cmd)
		{
		    if (cmd.USBData[0] == 0x12)
		    {
		        return CreateReturnMessage(cmd);
		    }
            return null;
		}

        /// <summary>
        /// cmd[1] holds comma-separated fields: args[1] is the action, args[2] is the PGN number,
        /// and from args[3] come groups of five fields: name, start bit, length, multiplier and
        /// offset. Every path returns null.
        /// </summary>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            try
            {
                string[] args = cmd[1].Split(',');
                if (cmd[0] == "PGNData")
                {
                    if (args[1] == "AddPGN")
                    {
                        // Eight fields is the minimum for one parameter group.
                        if (args.Length < 8)
                            return null;
                        PGN p = AddPGN(args[2]);
                        // AddPGN gives null for an existing or unparseable PGN, so its parameters
                        // are then skipped.
                        if (p != null)
                        {
                            // An incomplete trailing group throws when an index runs past the end.
                            // The exception is caught, and groups added before it are kept.
                            for (int ixParam = 3; ixParam < args.Length; ixParam = ixParam + 5)
                            {
                                p.AddParameter(args[ixParam], Convert.ToUInt16(args[ixParam + 1]), Convert.ToUInt16(args[ixParam + 2]), Convert.ToDouble(args[ixParam + 3]), Convert.ToInt16(args[ixParam + 4]));
                            }
                        }
                    }
                    if (args[1] == "RemovePGN")
                    {
                        RemovePGN(args[2]);
                    }
                    if (args[1] == "ClearList")
                    {
                        pgnlist.Clear();
                    }
                    return null;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the new PGN so its parameters can be attached; returns null on a duplicate or a
        /// parse failure.
        /// </summary>
        private PGN AddPGN(string pgn)
        {
            try
            {
                if (!PGNExist(pgn))
                {
                    PGN newPGN = new PGN(Convert.ToUInt32(pgn));
                    pgnlist.Add(newPGN);
                    return newPGN;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the string again for each comparison. An empty list gives false without parsing.
        /// </summary>
        private bool PGNExist(string pgn)
        {
            foreach (PGN p in pgnlist)
            {
                if (p.pgn == Convert.ToUInt32(pgn))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A number that does not parse leaves the list unchanged. The break avoids iterating a
        /// modified list.
        /// </summary>
        private void RemovePGN(string pgn)
        {
            try
            {
                uint value = Convert.ToUInt32(pgn);
                foreach (PGN p in pgnlist)
                {
                    if (p.pgn == value)
                    {
                        pgnlist.Remove(p);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        // Takes the USB message and converts it to data messages holding the parameter values.
        private String CreateReturnMessage(CommandStructure com)
        {
            string messages = "";
            UInt32 id = 0;
            UInt64 allBytes = 0;
            // ID bytes 2 to 5 are read big-endian: 0x01,0x02,0x03,0x04 gives 0x01020304.
            for (int ix = 2; ix < 6; ix++)
            {
                id = id << 8;
                id += Convert.ToByte(com.USBData[ix]);
            }
            // Data bytes 8 to 15 are packed with byte 15 most significant, so byte 8 ends up in
            // bits 0 to 7.
            for (int ixByte = 15; ixByte > 7; ixByte--)
            {
                allBytes = allBytes << 8;
                allBytes += Convert.ToByte(com.USBData[ixByte]);
            }
            foreach (PGN p in pgnlist)
            {
                // The ID must equal the stored PGN exactly, and only the first match is used.
                if (p.pgn == id)
                {
                    List<string> parameters = p.GetParameterListing();
                    foreach (string name in parameters)
                    {
                        Parameter param = p.GetParameter(name);
                        if (param != null)
                        {
                            // StartBit counts from 1: StartBit 9 with Length 8 shifts by 8 and
                            // masks with 0xFF, which selects byte 9.
                            UInt64 value = allBytes >> (param.StartBit - 1);
                            UInt64 mask = UInt64.MaxValue;
                            mask = mask >> (64 - param.Length);
                            // Offset is added before scaling, so raw 10, offset -5, multiplier 0.5
                            // gives 2.5.
                            param.CurrentValue = (Convert.ToDouble(value & mask) + param.Offset) * param.Multiplier;
                            // Each value is appended as "Data:module,name,value|". If no PGN
                            // matches, the result is an empty string.
                            messages += "Data:" + ModuleName + "," + param.Name + "," + Convert.ToString(param.CurrentValue) + "|";
                        }
                    }
                    break;
                }
            }
            return messages;
        }
    }
}
