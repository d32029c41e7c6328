/*
 * Turns text commands into fixed eight-short packets for the closed-loop module, always addressed
 * to joint 1. The constructor sets the plugin's identity fields and registers five channel names,
 * then calls Initialize. CreateCommands handles only "Data" commands. It picks the subcommand from
 * the second comma-separated field of cmd[1] and returns a one-element list, or null when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using CommonComponents;

namespace VallaTor
{
    public class ClosedLoopPluginHardware : HardwarePlugin
    {
        public ClosedLoopPluginHardware()
        {
            Name = "ClosedLoopPluginHardware";
            Description = "Closed loop control plugin";
            Version = "1.0.0";
            PluginDetails = this;

            //Name of the module IN THE EMBEDDED SOFTWARE
            //This is how CommandStructures are assigned to this hardware plugin!!!
            ModuleName = "ClosedLoopPluginHardware";
            //The USB address in Hex
            Identifier = "15";
            PartNumber = 0;
            Filename = "";

            // The five names registered here match the cmds[1] values that CreateCommands
            // recognises; each is paired with a channel number from 1 to 5.
            AddChannelAssignmentName("Start", 1);
            AddChannelAssignmentName("Reset", 2);
            AddChannelAssignmentName("LoopControl", 3);
            AddChannelAssignmentName("Gain", 4);
            AddChannelAssignmentName("PercentLoad", 5);

            Initialize();

        }



        /// <summary>
        /// Requires cmd to hold at least two entries and cmd[1] to split into at least three
        /// fields; otherwise the indexing below throws IndexOutOfRangeException. cmds[0] is never
        /// read, cmds[1] picks the setting and cmds[2] carries its value.
        /// </summary>
        public override List<CommandStructure> CreateCommands(string[] cmd)
        {
            List<CommandStructure> commands = new List<CommandStructure>();
            CommandStructure tempCommand;
            short jointNumberShort = 0;
            string[] cmds;
            short MSByte, LSByte;


            cmds = cmd[1].Split(',');

            if (cmd[0] == "Data"){
                //Closed Loop Control is joint 1
                jointNumberShort = 1;

                if (cmds[1] == "Gain"){
                    //Pack into two bytes
                    MSByte = Convert.ToInt16((Convert.ToInt32(cmds[2])) / 256);
                    // For cmds[2] = "1000", MSByte = 1000 / 256 = 3 and LSByte = 1000 & 0xFF =
                    // 232, so the pair rebuilds as 3 * 256 + 232 = 1000. Text that is not an
                    // integer makes Convert.ToInt32 throw FormatException.
                    LSByte = Convert.ToInt16((Convert.ToInt32(cmds[2])) & 0xFF);

                    tempCommand = new CommandStructure();
                    // Every packet built here has the same layout: category, loop command,
                    // subcommand, joint number, then payload slots, with the trailing slots set to
                    // 0xFF.
                    tempCommand.Data = new short[8];
                    tempCommand.Data[0] = Command.WAVEMAKER_CATEGORY;
                    tempCommand.Data[1] = Command.WAVEMAKER_LOOP_COMMAND;
                    tempCommand.Data[2] = Command.WAVEMAKER_GAIN;
                    tempCommand.Data[3] = jointNumberShort;
                    tempCommand.Data[4] = MSByte;
                    tempCommand.Data[5] = LSByte;
                    tempCommand.Data[6] = 0xFF;
                    tempCommand.Data[7] = 0xFF;

                    commands.Add(tempCommand);
                    return commands;
                }

                else if (cmds[1] == "PercentLoad"){
                    tempCommand = new CommandStructure();
                    tempCommand.Data = new short[8];
                    tempCommand.Data[0] = Command.WAVEMAKER_CATEGORY;
                    tempCommand.Data[1] = Command.WAVEMAKER_LOOP_COMMAND;
                    tempCommand.Data[2] = Command.WAVEMAKER_PERCENT_LOAD;
                    tempCommand.Data[3] = jointNumberShort;
                    // Percent load goes into a single slot without byte splitting; values outside
                    // the short range make Convert.ToInt16 throw OverflowException.
                    tempCommand.Data[4] = Convert.ToInt16(cmds[2]);
                    tempCommand.Data[5] = 0xFF;
                    tempCommand.Data[6] = 0xFF;
                    tempCommand.Data[7] = 0xFF;

                    commands.Add(tempCommand);
                    return commands;
                }
                else if (cmds[1] == "LoopControl")
                {
                    tempCommand = new CommandStructure();
                    tempCommand.Data = new short[8];
                    tempCommand.Data[0] = Command.WAVEMAKER_CATEGORY;
                    tempCommand.Data[1] = Command.WAVEMAKER_LOOP_COMMAND;
                    tempCommand.Data[2] = Command.WAVEMAKER_OPEN_CLOSED_LOOP;
                    tempCommand.Data[3] = jointNumberShort;
                    tempCommand.Data[4] = Convert.ToInt16(cmds[2]);
                    // Unlike the other packets, the LoopControl packet puts 0x00 rather than 0xFF
                    // in slot 5 after its value.
                    tempCommand.Data[5] = 0x00;
                    tempCommand.Data[6] = 0xFF;
                    tempCommand.Data[7] = 0xFF;

                    commands.Add(tempCommand);
                    return commands;
                }
                else if (cmds[1] == "Start"){
                    // Only the exact text "1" builds a start packet; any other value falls through
                    // to the null return at the end.
                    if (cmds[2] == "1"){
                        tempCommand = new CommandStructure();
                        tempCommand.Data = new short[8];
                        tempCommand.Data[0] = Command.WAVEMAKER_CATEGORY;
                        tempCommand.Data[1] = Command.WAVEMAKER_LOOP_COMMAND;
                        tempCommand.Data[2] = Command.WAVEMAKER_START_ENGINE;
                        tempCommand.Data[3] = jointNumberShort;
                        // Start and Reset carry no value from the input, so their first payload
                        // slot is a fixed 0x00.
                        tempCommand.Data[4] = 0x00;
                        tempCommand.Data[5] = 0xFF;
                        tempCommand.Data[6] = 0xFF;
                        tempCommand.Data[7] = 0xFF;

                        commands.Add(tempCommand);
                        return commands;
                    }
                }
                else if (cmds[1] == "Reset")
                {
                    tempCommand = new CommandStructure();
                    tempCommand.Data = new short[8];
                    tempCommand.Data[0] = Command.WAVEMAKER_CATEGORY;
                    tempCommand.Data[1] = Command.WAVEMAKER_LOOP_COMMAND;
                    tempCommand.Data[2] = Command.WAVEMAKER_RESET_MODEL;
                    tempCommand.Data[3] = jointNumberShort;
                    tempCommand.Data[4] = 0x00;
                    tempCommand.Data[5] = 0xFF;
                    tempCommand.Data[6] = 0xFF;
                    tempCommand.Data[7] = 0xFF;

                    commands.Add(tempCommand);
                    return commands;
                }


            }
            // Reached for a cmd[0] other than "Data", for an unrecognised setting name, or for
            // Start with a value other than "1". Callers get null here, not an empty list.
            return null;
        }


    }
}
